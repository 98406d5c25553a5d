/*
 * Adds a console command that lists the staffs and, when cheats are enabled, puts named staffs
 * into the local player's inventory, plus a component that logs what the character holds in the
 * right hand. Run checks its arguments, the player and the cheat state in that order, and prints a
 * message and stops at the first that fails. It then reduces the requested name with Plain and
 * compares it with each definition's Name, Id and Sheet. Each match is added, or noted as having
 * no room, and both lists are reported. StaffDiagnostics polls once a second and logs only when
 * the held item changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Staffs
{
    /// <summary>
    /// Console command: "skastaffs" lists the staffs; "skastaffs give &lt;name|all&gt;" puts one, or one of each,
    /// in the local player's inventory, when cheats are enabled.
    /// </summary>
    internal sealed class StaffsCommand : ConsoleCommand
    {
        public override string Name => "skastaffs";
        public override string Help => "lists the staffs of Ska's Staffs. 'skastaffs give <name|all>' puts " +
                                       "one, or one of each, in your inventory (a cheat: needs devcommands).";
        public override List<string> CommandOptionList() => new List<string> { "give" };

        public override void Run(string[] args)
        {
            var names = string.Join(", ", StaffDefs.All.Select(def => def.Name));
            // "skastaffs", "skastaffs give" with no name, or any first word other than give, all
            // print the list instead.
            if (args.Length < 2 || !string.Equals(args[0], "give", StringComparison.OrdinalIgnoreCase))
            {
                Console.instance.Print($"Ska's Staffs: {names}. 'skastaffs give <name|all>' puts one, or one of each, in your inventory.");
                return;
            }
            var player = Player.m_localPlayer;
            if (!player)
            {
                Console.instance.Print("Enter a world with a character first.");
                return;
            }
            if (!Console.instance.IsCheatsEnabled())
            {
                Console.instance.Print("'skastaffs give' is a cheat: type 'devcommands' first. It works in a world you host.");
                return;
            }
            // The remaining words are joined with no spaces, so ["give", "Staff", "of", "Stone"]
            // becomes "staffofstone" and matches whether or not the player typed the spaces.
            var wanted = Plain(string.Join("", args.Skip(1)));
            var inventory = player.GetInventory();
            var given = new List<string>();
            var full = new List<string>();
            foreach (var def in StaffDefs.All)
            {
                // "all" matches every staff. The Sheet length check keeps a staff with no sheet
                // name from matching input that has no letters or digits, since Plain would turn
                // both into the same empty text.
                if (wanted != "all" && wanted != Plain(def.Name) && wanted != Plain(def.Id)
                    && (def.Sheet.Length == 0 || wanted != Plain(def.Sheet))) { continue; }
                var prefab = PrefabManager.Instance.GetPrefab(def.Id);
                // A staff whose prefab is not registered goes into neither list, so if every match
                // is skipped here the "no staff of that name" message is printed.
                if (!prefab) { continue; }
                // Room is checked first, so a full inventory is reported by name instead of the
                // item being lost.
                if (!inventory.CanAddItem(prefab, 1)) { full.Add(def.Name); continue; }
                inventory.AddItem(prefab, 1);
                given.Add(def.Name);
            }
            if (given.Count == 0 && full.Count == 0)
            {
                Console.instance.Print("No staff of that name. Type 'skastaffs' for the list.");
                return;
            }
            if (given.Count > 0) { Console.instance.Print("Added: " + string.Join(", ", given) + "."); }
            if (full.Count > 0) { Console.instance.Print("No room in the inventory for: " + string.Join(", ", full) + "."); }
            StaffsPlugin.Log.LogInfo($"Console: gave {given.Count} staff(s); no room for {full.Count}.");
        }

        /// <summary>
        /// Keeps only letters and digits and lowercases them, so "Staff of Stone!" becomes
        /// "staffofstone".
        /// </summary>
        private static string Plain(string text) => new string(text.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
    }

    /// <summary>
    /// What the character holds in the right hand, reported each time it changes while the Diagnostics setting is on:
    /// the joint, each part under it with its renderers, which way it points, how far it reaches, its scale and its light.
    /// </summary>
    internal sealed class StaffDiagnostics : MonoBehaviour
    {
        /// <summary>
        /// The prefab name last seen in the right hand. It starts empty, so nothing is logged until
        /// something is held.
        /// </summary>
        private string _last = "";
        /// <summary>
        /// It starts at zero, so the first Update checks straight away.
        /// </summary>
        private float _nextCheck;

        private void Update()
        {
            if (Time.time < _nextCheck) { return; }
            _nextCheck = Time.time + 1f;
            var player = Player.m_localPlayer;
            if (!player) { return; }
            var weapon = player.GetCurrentWeapon();
            // An empty hand, or a weapon without a drop prefab, counts as "".
            var prefab = weapon?.m_dropPrefab ? weapon.m_dropPrefab.name : "";
            if (prefab == _last) { return; }
            // The change is recorded before the empty case returns, so unequipping and then
            // re-equipping the same staff logs it again.
            _last = prefab;
            if (prefab == "") { return; }
            var equipment = player.GetComponent<VisEquipment>();
            var hand = equipment ? equipment.m_rightHand : null;
            if (!hand)
            {
                StaffsPlugin.Log.LogInfo($"[test] Right hand: {prefab}; the hand joint was not found.");
                return;
            }
            // Only the direct children of the hand joint are walked, and children without
            // renderers are skipped.
            foreach (Transform part in hand)
            {
                var renderers = part.GetComponentsInChildren<Renderer>();
                if (renderers.Length == 0) { continue; }
                // The world-space box starts from the first renderer and grows to cover all of
                // them. Encapsulating the first one again changes nothing.
                var bounds = renderers[0].bounds;
                foreach (var renderer in renderers) { bounds.Encapsulate(renderer.bounds); }
                var light = part.GetComponentInChildren<Light>(true);
                // Directions are dot products against the character's axes. Heights are measured
                // from the character's feet, so a staff reaching from 0.20 to 1.90 is under two
                // metres tall.
                StaffsPlugin.Log.LogInfo($"[test] Right hand: {prefab} on joint '{hand.name}' as '{part.name}', {renderers.Length} renderer(s) " +
                    $"({string.Join(", ", renderers.Select(renderer => renderer.name + ":" + (renderer.sharedMaterial ? renderer.sharedMaterial.shader.name : "no material")))}); " +
                    $"its head end points {part.forward.y:0.00} up (1 is straight up), {Vector3.Dot(part.forward, player.transform.forward):0.00} forward; " +
                    $"the model's +X points {Vector3.Dot(part.right, player.transform.forward):0.00} forward, {Vector3.Dot(part.right, player.transform.right):0.00} to the character's right; " +
                    $"it reaches from {bounds.min.y - player.transform.position.y:0.00} to {bounds.max.y - player.transform.position.y:0.00} m above the feet; " +
                    $"scale {part.lossyScale.x:0.00}; light {(light ? $"{(light.enabled ? "on" : "off")}, range {light.range:0.0}" : "none")}.");
            }
        }
    }
}
