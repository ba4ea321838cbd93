/*
 * Clears and restarts the attached particle system, children included, whenever the object is
 * enabled with RestartOnEnable set, in edit mode as well.
 */
using UnityEngine;

namespace Blocks.Core
{
    [RequireComponent(typeof(ParticleSystem))]
    [ExecuteInEditMode]
    public class ParticleManager : MonoBehaviour
    {
        private ParticleSystem particle;

        public bool RestartOnEnable;

        private void Awake()
        {
            particle = GetComponent<ParticleSystem>();
        }

        private void OnEnable()
        {
            if (RestartOnEnable)
            {
                particle.Clear(true);
                particle.Play(true);
            }
        }
    }
}
