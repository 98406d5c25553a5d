using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Staffs
{
    /// <summary>
    ///   Builds a staff, whatever kind of model it comes with.
    ///
    ///   Every staff is a copy of a vanilla item, with the vanilla item's rig and aim.
    ///   Its model sits on the item's attach point in place of the vanilla model.
    /// </summary>
    internal static class StaffFactory
    {
        // An imported model is a prefab the modder exported as "<id>_model", with the glow
        // meshes in a child called that.
        private const string ModelSuffix = "_model";
        /// <summary>
        /// AddLight matches this against a mesh filter's object name, and PrepareMaterials matches
        /// the same word as a literal, so the two names must change together.
        /// </summary>
        private const string GlowPart = "glow";

        // The light sits over the part of the model this far along from the hand.
        private const float HeadFrom = 0.7f;

        // The vanilla item whose material gives imported models the game's weapon shader.
        // It is looked up once, when it is first needed.
        private const string WeaponPrefab = "SpearBronze";
        private static Material s_weapon;
        /// <summary>
        /// Written by Imported for the log line. Each staff keeps whichever value its last imported
        /// material wrote.
        /// </summary>
        private static string s_importedHow;
        /// <summary>
        /// Kept apart from s_weapon so that a lookup that found nothing is not repeated, and its
        /// warning is logged only once.
        /// </summary>
        private static bool s_weaponLooked;

        // The rotation the icon is rendered from.
        private static readonly Quaternion IconRotation =
            Quaternion.Euler(0f, 0f, 45f) * Quaternion.Euler(-90f, 180f, 0f);

        /// <summary>
        ///   Builds a copy of the vanilla item named in the staff's Base, with the staff's
        ///   model in place of its own. It prepares the materials, the collider, the effects,
        ///   the light, the abilities and the icon, and then adds the item to Jotunn.
        /// </summary>
        public static void Add(AssetBundle bundle, StaffDef def, Shader gameShader)
        {
            // A staff with Id "fire" needs a prefab named "fire_model" in the bundle.
            var key = def.Id + ModelSuffix;
            var asset = bundle.LoadAsset<GameObject>(key);
            if (asset == null)
                throw new InvalidOperationException($"The bundle has no prefab named {key}.");

            var config = new ItemConfig
            {
                Name = "$" + def.NameToken,
                Description = "$" + def.DescriptionToken,
                CraftingStation = def.CraftingStation
            };
            foreach (var (item, amount, amountPerLevel) in def.Recipe)
                config.AddRequirement(item, amount, amountPerLevel);

            // A copy of the game's own prefab, so the staff keeps its rig, animations and attack.
            var customItem = new CustomItem(def.Id, def.Base, config);
            // Throws before anything else is built, so a bad Base never reaches Jotunn.
            if (customItem.ItemPrefab == null)
                throw new InvalidOperationException($"Could not copy {def.Base}.");

            var attach = customItem.ItemPrefab.transform.Find("attach");
            if (attach == null)
                throw new InvalidOperationException($"{def.Base} has no 'attach' child.");

            // The visual must exist before the materials, collider, effects and light, which all
            // work on it.
            var visual = ReplaceVisual(attach, asset, customItem.ItemPrefab.layer);
            // Cleared before PrepareMaterials, the only path that sets it, so a previous staff's
            // value never shows in this staff's log.
            s_importedHow = null;    // set per part by the imported-materials path

            var prepared = PrepareMaterials(visual, gameShader, def.Brightness);
            // Throws when the model has no mesh, which stops the staff before it is added.
            var shown = AddCollider(visual);
            if (def.Crackle is CrackleShape crackle)
                if (StaffsPlugin.CrackleRate.Value > 0f)
                    visual.AddComponent<Crackle>().Set(crackle, StaffsPlugin.CrackleRate.Value);

            // The head effects, one per shape the staff lists.
            if (StaffsPlugin.HeadEffects.Value)
                foreach (var shape in def.Motes)
                    visual.AddComponent<Motes>().Set(shape);

            // The light hangs from attach, not from the visual, so the icon's copy of the visual
            // has no light in it.
            var lightAt = AddLight(attach, visual, def, customItem.ItemPrefab.layer);

            var shared = customItem.ItemDrop.m_itemData.m_shared;

            // The staff's abilities, set before the icon is rendered.
            Abilities.Configure(def, shared);

            var icon = RenderIcon(visual, def.Id);
            // When rendering fails, m_icons stays as the copied vanilla item left it.
            if (icon != null) shared.m_icons = new[] { icon };
            else StaffsPlugin.Log.LogWarning($"{def.Id}: the icon could not be rendered; it keeps the {def.Base} icon.");

            // Gets the rendered icon, the vanilla one, or null when the item has no icons at all.
            Abilities.AddRecharge(def, shared.m_icons is { Length: > 0 } icons ? icons[0] : null);

            if (!ItemManager.Instance.AddItem(customItem))
                throw new InvalidOperationException($"Jotunn refused to add {def.Id}.");

            var adding = $"Added {def.Id} ({def.Name}): copied from {def.Base}, ability {def.Ability}, {prepared} material(s) ";
            StaffsPlugin.Log.LogInfo(adding + $"({(s_importedHow != null ? "imported model, " + s_importedHow : gameShader ? "game shader " + gameShader.name : "bundle shader")}), " +
                $"along the staff {shown.min.z:0.##} to {shown.max.z:0.##} m from the hand, " +
                $"across {shown.size.x:0.##} x {shown.size.y:0.##} m, " +
                $"light {(lightAt.HasValue ? $"{def.Light} at {lightAt.Value.z:0.##} m" : "none")}, " +
                $"icon {(icon != null ? "rendered" : "vanilla")}, " +
                $"recipe {string.Join(", ", def.Recipe.Select(r => $"{r.item} {r.amount}"))}");
        }

        /// <summary>
        ///   Puts the model where the vanilla visual was, on the item's layer; the model
        ///   keeps its own materials and shape.
        /// </summary>
        static GameObject ReplaceVisual(Transform attach, GameObject model, int layer)
        {
            // DestroyImmediate removes a child at once and shifts the indices, so the loop counts
            // down.
            for (var i = attach.childCount - 1; i >= 0; i--)
                UnityEngine.Object.DestroyImmediate(attach.GetChild(i).gameObject);

            // The exported root's own offset, rotation and scale are dropped, so the model must
            // have the hand at its origin with the staff along +z.
            var visual = UnityEngine.Object.Instantiate(model, attach, false);
            visual.name = "visual";
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
            visual.transform.localScale = Vector3.one;
            // Inactive children are included, so parts switched on later still sit on the item's
            // layer.
            foreach (var t in visual.GetComponentsInChildren<Transform>(true))
                t.gameObject.layer = layer;
            return visual;
        }

        /// <summary>
        ///   Makes every material in <paramref name="visual"/> its own copy, set in the
        ///   game's own shader where the names match. On the glow part the emission is
        ///   scaled by the glow strength, and the colour is darkened below full brightness.
        ///   Materials with normal or metal-gloss maps are rebuilt by <see cref="Imported"/>.
        /// </summary>
        static int PrepareMaterials(GameObject visual, Shader gameShader, float brightness)
        {
            var count = 0;
            // A negative strength counts as zero, but brightness is not clamped. For example, a
            // strength of 2 and a brightness of 0.5 give a glow of 1.
            var glow = Mathf.Max(0f, StaffsPlugin.GlowStrength.Value) * brightness;
            foreach (var renderer in visual.GetComponentsInChildren<Renderer>(true))
            {
                // This getter returns a copy of the array, so the changes only take effect when it
                // is written back below.
                var materials = renderer.sharedMaterials;
                for (var i = 0; i < materials.Length; i++)
                {
                    // Empty slots are left as they are and not counted.
                    if (!materials[i]) continue;
                    // Imported materials skip the glow-part rule below. Imported scales their
                    // emission itself.
                    if (IsImported(materials[i]))
                    {
                        materials[i] = Imported(materials[i], gameShader, glow);
                        count++;
                        continue;
                    }
                    // A copy, so the bundle's material and any other staff using it stay
                    // unchanged.
                    var material = new Material(materials[i]);
                    // The bundle's shader is swapped for the game's one of the same name.
                    if (gameShader && gameShader.name == material.shader.name)
                        material.shader = gameShader;
                    // Only a renderer whose object is named exactly "glow" has its emission
                    // scaled.
                    if (renderer.name == "glow" && material.HasProperty("_EmissionColor"))
                    {
                        material.SetColor("_EmissionColor", material.GetColor("_EmissionColor") * glow);
                        // Below full brightness the colour is darkened too, keeping its alpha.
                        if (brightness < 1f && material.HasProperty("_Color"))
                        {
                            // With a brightness of 0.5, (0.8, 0.6, 0.4, 1) becomes (0.4, 0.3, 0.2,
                            // 1).
                            var staff = material.GetColor("_Color");
                            material.SetColor("_Color", new Color(
                                staff.r * brightness, staff.g * brightness, staff.b * brightness,
                                staff.a));
                        }
                    }
                    materials[i] = material;
                    count++;
                }
                renderer.sharedMaterials = materials;
            }
            // The count of materials replaced, empty slots excluded.
            return count;
        }

        // A material of an imported model: one with a metal-gloss or a normal map.
        static bool IsImported(Material material)
        {
            // The Unity object test is false both for an empty slot and for a destroyed texture.
            var metal = material.HasProperty("_MetallicGlossMap") && material.GetTexture("_MetallicGlossMap");
            var bump = material.HasProperty("_BumpMap") && material.GetTexture("_BumpMap");
            return metal || bump;
        }

        /// <summary>
        ///   An imported material redone on the game's weapon material when the config asks
        ///   for "Weapon" and one is found, carrying over its main, normal, metal-gloss and
        ///   emission maps. Otherwise a copy of the material itself, with its emission
        ///   scaled by the glow.
        /// </summary>
        static Material Imported(Material source, Shader gameShader, float glow)
        {
            // Case and surrounding spaces are ignored, so " weapon " matches. Any other value
            // takes the fallback.
            var template = string.Equals(StaffsPlugin.ImportedShader.Value.Trim(), "Weapon", StringComparison.OrdinalIgnoreCase)
                ? WeaponTemplate() : null;
            var eyes = source.HasProperty("_EmissionMap") ? source.GetTexture("_EmissionMap") : null;
            // Set for each material, so the last imported material on the staff decides what the
            // log shows.
            s_importedHow = template != null ? "the game's weapon shader " + template.shader.name : "the game's Standard shader";
            if (template == null)
            {
                var fallback = new Material(source);
                if (gameShader && gameShader.name == fallback.shader.name) fallback.shader = gameShader;
                if (fallback.HasProperty("_EmissionColor"))
                    fallback.SetColor("_EmissionColor", fallback.GetColor("_EmissionColor") * glow);
                return fallback;
            }
            // A copy, so the vanilla item's own material stays untouched.
            var material = new Material(template);
            material.name = source.name + "_weapon";
            // White, so the template's tint does not colour the model's main texture.
            material.SetColor("_Color", Color.white);
            material.SetTexture("_MainTex", source.GetTexture("_MainTex"));
            var map = source.HasProperty("_BumpMap") ? source.GetTexture("_BumpMap") : null;
            var metal = source.HasProperty("_MetallicGlossMap") ? source.GetTexture("_MetallicGlossMap") : null;
            // Each keyword follows whether the source has the map, not whether the template has
            // one.
            if (map && material.HasProperty("_BumpMap"))
            {
                material.SetTexture("_BumpMap", map);
                material.EnableKeyword("_NORMALMAP");
            }
            else material.DisableKeyword("_NORMALMAP");
            if (metal && material.HasProperty("_MetallicGlossMap"))
            {
                material.SetTexture("_MetallicGlossMap", metal);
                material.EnableKeyword("_METALLICGLOSSMAP");
            }
            else material.DisableKeyword("_METALLICGLOSSMAP");
            // The emission map is lit at the glow strength alone; the source's emission colour is
            // not carried over. Without a map, or at zero glow, emission is set to black.
            if (eyes && glow > 0f && material.HasProperty("_EmissionMap"))
            {
                material.SetTexture("_EmissionMap", eyes);
                material.SetColor("_EmissionColor", Color.white * glow);
                material.EnableKeyword("_EMISSION");
            }
            else if (material.HasProperty("_EmissionColor"))
            {
                material.SetColor("_EmissionColor", Color.black);
            }
            return material;
        }

        // The first material on the weapon prefab's mesh renderers that uses the game's
        // weapon shader, looked up once.
        static Material WeaponTemplate()
        {
            if (s_weaponLooked) return s_weapon;
            s_weaponLooked = true;
            var mace = PrefabManager.Instance.GetPrefab(WeaponPrefab);
            // Only MeshRenderers are searched, so skinned meshes are never chosen.
            s_weapon = mace
                ? mace.GetComponentsInChildren<Renderer>(true).OfType<MeshRenderer>()
                    .SelectMany(renderer => renderer.sharedMaterials)
                    .FirstOrDefault(material => material && material.shader && material.shader.name == "Custom/Creature")
                : null;
            if (s_weapon == null)
                StaffsPlugin.Log.LogWarning($"The game's weapon shader was not found on {WeaponPrefab}; imported models use the Standard shader.");
            return s_weapon;
        }

        /// <summary>
        ///   A box collider over every mesh of the model, in the visual's own space.
        ///   The bounds are returned for the log.
        /// </summary>
        static Bounds AddCollider(GameObject visual)
        {
            // This also throws when every mesh has no vertices.
            if (!TryBounds(visual, _ => true, out var bounds))
                throw new InvalidOperationException("The model has no mesh.");

            // The visual sits at identity under attach, so these bounds also hold in attach's
            // space.
            var collider = visual.AddComponent<BoxCollider>();
            collider.center = bounds.center;
            collider.size = bounds.size;
            return bounds;
        }

        /// <summary>
        ///   The staff's own light: none while the strength is zero or the colour is missing
        ///   or unreadable. It sits at the middle of the glow part past <see cref="HeadFrom"/>,
        ///   or of the whole model past it when there is no glow part, and casts no shadows.
        /// </summary>
        static Vector3? AddLight(Transform attach, GameObject visual, StaffDef def, int layer)
        {
            // For example, a config intensity of 1.5 and a brightness of 0.8 give 1.2.
            var strength = StaffsPlugin.LightIntensity.Value * def.Brightness;
            if (string.IsNullOrEmpty(def.Light) || strength <= 0f) return null;
            if (!ColorUtility.TryParseHtmlString(def.Light, out var colour))
            {
                StaffsPlugin.Log.LogWarning(
                    $"{def.Id}: '{def.Light}' is not a colour, so the staff has no light.");
                return null;
            }
            // The glow part's head, or the whole model's when there is no glow part.
            if (!TryBounds(visual, filter => filter.name == GlowPart, out var bounds, HeadFrom)
                && !TryBounds(visual, _ => true, out bounds, HeadFrom))
                return null;

            var light = new GameObject("light") { layer = layer };
            light.transform.SetParent(attach, false);
            // The bounds are in the visual's space, which equals attach's space because the visual
            // sits at identity.
            light.transform.localPosition = bounds.center;
            var lit = light.AddComponent<Light>();
            lit.type = LightType.Point;
            lit.color = colour;
            lit.intensity = strength;
            lit.range = StaffsPlugin.LightRange.Value;
            lit.shadows = LightShadows.None;
            light.AddComponent<LightLod>();
            return bounds.center;
        }

        /// <summary>
        ///   The bounds, in the visual's own space, of every mesh <paramref name="pass"/>
        ///   accepts, counting only points at or above <paramref name="fromZ"/>: vertex by
        ///   vertex where the mesh can be read, and over its box's eight corners where it
        ///   cannot.
        /// </summary>
        static bool TryBounds(GameObject visual, Func<MeshFilter, bool> pass, out Bounds bounds,
                              float fromZ = float.NegativeInfinity)
        {
            var any = false;
            bounds = default(Bounds);
            var vertices = new List<Vector3>();
            foreach (var filter in visual.GetComponentsInChildren<MeshFilter>(true))
            {
                if (!filter.sharedMesh || !pass(filter)) continue;
                // The part's placement relative to the visual.
                var placement = visual.transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;

                // GetVertices clears the reused list before filling it.
                if (filter.sharedMesh.isReadable) filter.sharedMesh.GetVertices(vertices);
                else
                {
                    // The box corners can lie outside the real mesh, so unreadable meshes can give
                    // larger bounds.
                    vertices.Clear();
                    var box = filter.sharedMesh.bounds;
                    // The bits of i choose the side on each axis. For example, i = 5 (binary 101)
                    // gives +x, -y, +z.
                    for (var i = 0; i < 8; i++)
                        vertices.Add(box.center + new Vector3(
                            (i & 1) == 0 ? -box.extents.x : box.extents.x,
                            (i & 2) == 0 ? -box.extents.y : box.extents.y,
                            (i & 4) == 0 ? -box.extents.z : box.extents.z));
                }

                foreach (var vertex in vertices)
                {
                    var point = placement.MultiplyPoint3x4(vertex);
                    // Points are dropped, not clipped, so the bounds begin at the lowest kept
                    // point, which can lie above fromZ.
                    if (point.z < fromZ) continue;
                    if (any) bounds.Encapsulate(point);
                    else bounds = new Bounds(point, Vector3.zero);
                    any = true;
                }
            }
            return any;
        }

        /// <summary>
        ///   Renders the icon from a copy of the model placed at the origin, turned by
        ///   <see cref="IconRotation"/>, through Jotunn's render manager.
        /// </summary>
        static Sprite RenderIcon(GameObject visual, string name)
        {
            // A copy, so moving it to the origin leaves the item prefab as it is.
            var copy = UnityEngine.Object.Instantiate(visual);
            try
            {
                copy.name = name;
                copy.transform.position = Vector3.zero;
                copy.transform.rotation = Quaternion.identity;
                var request = new RenderManager.RenderRequest(copy)
                {
                    Rotation = IconRotation,
                    DistanceMultiplier = 0.85f
                };
                return RenderManager.Instance.Render(request);
            }
            catch (Exception e)
            {
                // Any failure gives null, and the staff then keeps its vanilla icon.
                StaffsPlugin.Log.LogWarning($"Icon render for {name} failed: {e.Message}");
                return null;
            }
            finally
            {
                // The copy is destroyed whether or not the render succeeded.
                UnityEngine.Object.DestroyImmediate(copy);
            }
        }
    }
}
