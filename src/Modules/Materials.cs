/*
 * Loads materials from an asset bundle and moves them onto the game's deferred standard shader
 * named by hopooShaderName. The normal map, emission map and emission colour are read from the
 * standard shader's properties and written to the new shader's _NormalTex, _EmTex and _EmColor.
 * SetEmission then adjusts the glow of a material that has already been converted.
 */
using UnityEngine;

namespace ZabuzaMod.Modules
{
    // The bundle's materials are authored with Unity's standard shader; the game draws its
    // characters with its own deferred shader, so they are moved onto that one with their maps.
    public static class Materials
    {
        private const string hopooShaderName = "Hopoo Games/Deferred/Standard";

        public static Material LoadMaterial(AssetBundle bundle, string materialName)
        {
            // A missing asset is logged with the bundle's name and yields null, so callers must
            // allow for a null material.
            Material material = bundle.LoadAsset<Material>(materialName);
            if (!material)
            {
                Log.ErrorAssetBundle(materialName, bundle.name);
                return null;
            }
            return ConvertDefaultShaderToHopoo(material);
        }

        public static Material ConvertDefaultShaderToHopoo(Material material)
        {
            // A material already on the target shader is returned untouched, so converting twice
            // changes nothing.
            if (material.shader && material.shader.name == hopooShaderName)
            {
                return material;
            }
            // HasProperty checks the current shader, so the maps are read while the standard
            // shader is still set and before the swap below.
            Texture bump = material.HasProperty("_BumpMap") ? material.GetTexture("_BumpMap") : null;
            Texture emission = material.HasProperty("_EmissionMap") ? material.GetTexture("_EmissionMap") : null;
            // Without an emission colour, black is written to _EmColor, so the converted material
            // does not glow.
            Color emissionColor = material.HasProperty("_EmissionColor") ? material.GetColor("_EmissionColor") : Color.black;

            material.shader = Shader.Find(hopooShaderName);
            if (bump)
            {
                material.SetTexture("_NormalTex", bump);
            }
            if (emission)
            {
                material.SetTexture("_EmTex", emission);
            }
            // Set unconditionally, so any _EmColor left over from before is always overwritten.
            material.SetColor("_EmColor", emissionColor);
            return material;
        }

        public static Material SetEmission(Material material, float emission, Color emissionColor)
        {
            // _EmPower scales the glow, and _EmColor gives its colour; the same material is
            // returned so calls can be chained.
            material.SetFloat("_EmPower", emission);
            material.SetColor("_EmColor", emissionColor);
            return material;
        }
    }
}
