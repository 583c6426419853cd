/*
 * Particle effect that starts hidden. When turned on with a skinned mesh, it makes each listed
 * particle system emit from that mesh and then shows itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NordeRen
{
    public class MainChracterVFX : MonoBehaviour
    {
        public List<ParticleSystem> meshParticles;

        public void Start()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// A null mesh leaves the effect hidden, and null list entries are skipped; the shape
        /// module is a handle, so setting its fields changes the particle system directly.
        /// </summary>
        public void TurnON(SkinnedMeshRenderer mesh)
        {
            if (mesh == null)
            {
                return;
            }

            if (meshParticles != null)
            {
                foreach (var particle in meshParticles)
                {
                    if (particle != null)
                    {
                        var shape = particle.shape;
                        shape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
                        shape.skinnedMeshRenderer = mesh;
                    }
                }
            }
           

            gameObject.SetActive(true);
        }
    }
}
