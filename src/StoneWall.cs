/*
 * Clones the first rock named in the settings that can be measured into a wall prefab with its
 * drops removed and its health set, then raises stretched copies of it where a player aims.
 * MakePrefab must run before Cast, which refuses while no prefab exists. Both rely on s_shape, the
 * unscaled mesh extent, to turn the configured length, height and depth into a scale and a
 * position. Cast stores the raise time and lifetime on the wall's ZDO. RisingWall reads them on
 * each game that loads the wall, animating a young wall up from below and letting the owner's game
 * destroy it once its life has passed.
 */
using System;
using UnityEngine;
using Jotunn.Entities;
using Jotunn.Managers;

namespace Staffs
{
    internal static class StoneWall
    {
        public const string PrefabName = "SkaStaffs_StoneWall";

        /// <summary>
        /// Stays null until a rock is found and measured; Cast checks it and fails while it is
        /// null.
        /// </summary>
        private static GameObject s_prefab;

        // The size of the cloned rock's meshes before it is stretched.
        internal static Bounds s_shape;

        // Stored on the wall: when it was raised, and how many seconds it stands.
        public static readonly int BornKey = "SkaStaffs_born".GetStableHashCode();
        /// <summary>
        /// GetStableHashCode gives the same key on every game, so values written by the caster's
        /// game can be read by the others.
        /// </summary>
        public static readonly int LifeKey = "SkaStaffs_life".GetStableHashCode();

        public static void MakePrefab()
        {
            // Later calls keep the first prefab, so rock and health settings changed afterwards
            // are not applied.
            if (s_prefab) { return; }

            // The settings name the rocks to clone; the first one that exists and can be measured wins.
            foreach (string name in Settings.StoneRock.Value.Split(','))
            {
                string source = name.Trim();
                if (source.Length == 0) { continue; }

                // Names that resolve to no prefab are skipped before any clone is made.
                if (!PrefabManager.Instance.GetPrefab(source)) { continue; }

                GameObject wall = PrefabManager.Instance.CreateClonedPrefab(PrefabName, source);
                if (!wall) { continue; }

                // The wall drops nothing when it is broken.
                foreach (DropOnDestroyed dropOnDestroyed in wall.GetComponentsInChildren<DropOnDestroyed>(true))
                {
                    // Removed at once rather than at the end of the frame, so the prefab is
                    // registered without it.
                    UnityEngine.Object.DestroyImmediate(dropOnDestroyed);
                }
                foreach (Destructible part in wall.GetComponentsInChildren<Destructible>(true))
                {
                    part.m_spawnWhenDestroyed = null;
                    // The health is read once here, and every wall raised afterwards starts with
                    // it.
                    part.m_health = Settings.StoneHealth.Value;
                }

                ZNetView view = wall.GetComponent<ZNetView>();
                if (view)
                {
                    // The stretched scale is sent to the other players.
                    view.m_syncInitialScale = true;
                }

                // Every instance carries RisingWall, including those created on other players'
                // games.
                wall.AddComponent<RisingWall>();

                // s_shape is overwritten on each attempt, so only the rock that passes this check
                // leaves its measurement behind.
                if (!LocalBounds(wall, out s_shape) || s_shape.size.x < 0.01f || s_shape.size.y < 0.01f || s_shape.size.z < 0.01f)
                {
                    // A rock without a measurable shape cannot be stretched; the next one is tried.
                    StaffsPlugin.Log.LogWarning("Staff of Stone: the rock '" + source + "' has no shape to measure; the next one is tried.");
                    continue;
                }

                PrefabManager.Instance.AddPrefab(new CustomPrefab(wall, false));
                s_prefab = wall;
                StaffsPlugin.Log.LogInfo("Staff of Stone: the wall is a copy of '" + source + "', " +
                    s_shape.size.x.ToString("0.##") + " x " + s_shape.size.y.ToString("0.##") +
                    " x " + s_shape.size.z.ToString("0.##") + " m before it is stretched, " +
                    (view ? "sent to other players" : "WITHOUT a network part") + ", " +
                    wall.GetComponentsInChildren<Destructible>(true).Length + " breakable part(s).");
                return;
            }

            StaffsPlugin.Log.LogWarning("Staff of Stone: none of the rocks named in the settings (" +
                Settings.StoneRock.Value + ") exists; the staff does nothing.");
        }

        public static bool Cast(Player player)
        {
            if (!s_prefab)
            {
                player.Message(MessageHud.MessageType.Center, "The staff finds no rock to raise");
                return false;
            }

            Vector3 spot = Aim.Spot(player, Settings.StoneReach.Value);

            Vector3 face = spot - player.transform.position;
            face.y = 0f;
            // When the aimed spot lies within 0.1 m of the caster horizontally, normalizing would
            // give no usable direction, so the caster's facing is used.
            face = face.sqrMagnitude > 0.01f ? face.normalized : player.transform.forward;

            // The wall is the rock, stretched to the configured size and turned to face the caster.
            float length = Settings.StoneLength.Value;
            float height = Settings.StoneHeight.Value;
            float depth = Settings.StoneDepth.Value;
            // For example, a rock measuring 2 x 1 x 1 with length 6, height 3 and depth 1 gives a
            // scale of 3, 3.4, 1; the extra 0.4 m of height is the part buried below ground.
            Vector3 scale = new Vector3(length / s_shape.size.x, (height + 0.4f) / s_shape.size.y, depth / s_shape.size.z);

            Quaternion turn = Quaternion.LookRotation(face);
            float ground = Vfx.GroundHeight(spot);
            Vector3 head = Vector3.Scale(s_shape.center, scale);
            // Subtracting the turned horizontal offset of the scaled mesh centre puts the middle
            // of the wall, not the rock's pivot, on the aimed spot.
            Vector3 drop = new Vector3(spot.x, 0f, spot.z) - turn * new Vector3(head.x, 0f, head.z);

            // The bottom of the stretched rock sits 0.4 m below the ground at the aimed spot.
            drop.y = ground - 0.4f - s_shape.min.y * scale.y;

            GameObject instance = UnityEngine.Object.Instantiate(s_prefab, drop, turn);
            ZNetView view = instance.GetComponent<ZNetView>();
            // Without a valid network view the wall cannot be scaled or stored, so it is removed
            // and the cast fails.
            if (!view || !view.IsValid())
            {
                UnityEngine.Object.Destroy(instance);
                return false;
            }
            // Set through the view so that, with m_syncInitialScale on, the stretched scale
            // reaches other games.
            view.SetLocalScale(scale);

            ZDO zdo = view.GetZDO();
            // Network time in ticks; RisingWall turns it back into a DateTime to measure the
            // wall's age.
            zdo.Set(BornKey, ZNet.instance.GetTime().Ticks);
            // A life of zero or less makes RisingWall keep the wall until it is broken.
            zdo.Set(LifeKey, Settings.StoneSeconds.Value);

            Net.Send(Net.Kind.Stone, package =>
            {
                package.Write(new Vector3(spot.x, ground, spot.z));
                package.Write(length);
            });

            StaffsPlugin.Log.LogInfo("Staff of Stone: a wall " + length.ToString("0.#") + " x " + depth.ToString("0.#") + " x " +
                height.ToString("0.#") + " m at " + spot.x.ToString("0") + ", " + ground.ToString("0") + ", " + spot.z.ToString("0") +
                ", stretched by " + scale.x.ToString("0.##") + ", " + scale.y.ToString("0.##") + ", " + scale.z.ToString("0.##") + "; " +
                (Settings.StoneSeconds.Value > 0f ? "it stands for " + Settings.StoneSeconds.Value.ToString("0") + " s." : "it stands until it is broken."));
            return true;
        }

        // The ground effect of a wall rising or crumbling.
        public static void Show(Vector3 at, float length)
        {
            Color sand = new Color(0.75f, 0.68f, 0.55f);
            GroundRing.Spawn(at, length * 0.6f, 0.9f, sand, 0.5f, 0.4f);
            Vfx.Burst(at + Vector3.up * 0.3f, sand, 40, 5f, 0.35f);
            Vfx.PlayGameEffect(Settings.StoneEffects.Value, at, Quaternion.identity, 12f);
        }

        // The extent of the prefab's meshes in the space of its root, measured from the meshes
        // themselves rather than from renderers.
        private static bool LocalBounds(GameObject prefab, out Bounds bounds)
        {
            bool any = false;
            bounds = new Bounds();
            // Each mesh's matrix is carried into root space, so the offsets, turns and scales of
            // child objects are included.
            Matrix4x4 toLocal = prefab.transform.worldToLocalMatrix;
            foreach (MeshFilter mesh in prefab.GetComponentsInChildren<MeshFilter>(true))
            {
                if (!mesh.sharedMesh) { continue; }
                Matrix4x4 toWorld = toLocal * mesh.transform.localToWorldMatrix;
                Bounds local = mesh.sharedMesh.bounds;
                // Bits 0, 1 and 2 of the corner pick the low or high side on x, y and z; corner 5
                // (binary 101) is +x, -y, +z.
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 point = toWorld.MultiplyPoint3x4(local.center + new Vector3(
                        (corner & 1) == 0 ? -local.extents.x : local.extents.x,
                        (corner & 2) == 0 ? -local.extents.y : local.extents.y,
                        (corner & 4) == 0 ? -local.extents.z : local.extents.z));
                    // The first corner seeds the bounds, so the root's origin is not included
                    // unless a mesh reaches it.
                    if (any) { bounds.Encapsulate(point); }
                    else { bounds = new Bounds(point, Vector3.zero); }
                    any = true;
                }
            }
            // False when no mesh filter holds a mesh.
            return any;
        }
    }

    // A freshly raised wall starts below its resting place and rises into it; the owner's game
    // removes it once its life has run out.
    internal sealed class RisingWall : MonoBehaviour
    {
        private ZNetView _view;
        private Vector3 _home;
        private float _drop;
        /// <summary>
        /// Below zero means not rising; from 0 to 1 it is the progress of the rise.
        /// </summary>
        private float _rise = -1f;
        private float _nextCheck;

        private const float RiseSeconds = 0.7f;

        private void Start()
        {
            _view = GetComponent<ZNetView>();
            if (_view == null || !_view.IsValid() || ZNet.instance == null) { return; }

            // Only a wall raised less than 3 s ago rises; one loaded later, or one with no raise
            // time, appears already in place.
            if (Age() < 3d)
            {
                _home = transform.position;
                // The wall starts at least 1 m below its resting place.
                _drop = Mathf.Max(1f, Settings.StoneHeight.Value + 0.5f);
                _rise = 0f;
                transform.position = _home - Vector3.up * _drop;
            }
        }

        private double Age()
        {
            long born = _view.GetZDO().GetLong(StoneWall.BornKey, 0L);
            // A missing raise time counts as endlessly old, so a wall with a positive life but no
            // raise time is removed at the owner's next check.
            return born != 0L ? (ZNet.instance.GetTime() - new DateTime(born)).TotalSeconds : double.MaxValue;
        }

        private void Update()
        {
            if (_rise >= 0f)
            {
                _rise += Time.deltaTime / RiseSeconds;
                float t = Mathf.Clamp01(_rise);
                // An ease-out curve: at t = 0.5 the eased value is 0.75, so three quarters of the
                // rise happens in the first half.
                float eased = 1f - (1f - t) * (1f - t);
                transform.position = _home - Vector3.up * (_drop * (1f - eased));
                if (t >= 1f) { _rise = -1f; }
            }

            if (_view == null || Time.time < _nextCheck) { return; }
            // The lifetime is checked once a second rather than every frame.
            _nextCheck = Time.time + 1f;
            // Only the owner's game destroys the wall, and ZNetView.Destroy removes it from every
            // game.
            if (!_view.IsValid() || !_view.IsOwner() || ZNet.instance == null) { return; }

            float life = _view.GetZDO().GetFloat(StoneWall.LifeKey, 0f);
            if (life <= 0f || Age() <= life) { return; }

            // The ring sits on the ground under the middle of the stretched rock, as long as the wall.
            Bounds shape = StoneWall.s_shape;
            Vector3 bottom = transform.TransformPoint(new Vector3(shape.center.x, shape.min.y, shape.center.z));
            // Raising the point by 0.4 m puts the ring back on the ground. The stretched width,
            // shape.size.x times the x scale, equals the configured length.
            StoneWall.Show(bottom + Vector3.up * 0.4f, shape.size.x * transform.localScale.x);
            _view.Destroy();
        }
    }
}
