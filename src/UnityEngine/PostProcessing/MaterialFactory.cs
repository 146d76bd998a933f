/*
 * Caches one material per shader name, creating it on first request, and destroys every cached
 * material on Dispose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEngine.PostProcessing
{
    // Small material cache that makes sure we only create one version of our
    // material
    public sealed class MaterialFactory : IDisposable
    {
        Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        public Material Get(string shaderName)
        {
            Material material;

            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);

                // An unknown shader name throws instead of caching null.
                if (shader == null)
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

                // The name keeps only the text after the last '/', so "Hidden/Post FX/Bloom" gives
                // "PostFX - Bloom". With no '/', LastIndexOf returns -1 and the whole name is
                // kept.
                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            foreach (var kvp in m_Materials)
                GraphicsUtils.Destroy(kvp.Value);
            // Clearing lets the factory be reused; a later Get creates fresh materials.
            m_Materials.Clear();
        }
    }
}
