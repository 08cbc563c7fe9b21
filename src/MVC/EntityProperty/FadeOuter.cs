/*
 * Fades out every particle system under this object and then destroys the object. Awake collects
 * the child systems, including inactive ones, and allocates one particle buffer per system.
 * Nothing happens per frame until Remove sets the fading flag. From then on, Update lowers a
 * shared alpha by two per second and writes it into each live particle's startColor. Once alpha
 * reaches zero it zeroes all particles, stops each system and destroys the game object.
 */
using UnityEngine;

namespace MVC.EntityProperty
{
    public class FadeOuter : MonoBehaviour
    {
        private float _alpha = 1f;
        private ParticleSystem[] systems;
        private bool _fadingOut;
        
        private ParticleSystem.Particle[][] particles;
        private void Awake()
        {
            systems = GetComponentsInChildren<ParticleSystem>(true);
            particles = new ParticleSystem.Particle[systems.Length][];
            
            for (int i = 0; i < systems.Length; i++)
            {
                // Each buffer is sized once to maxParticles, so the per-frame fade can call
                // GetParticles without allocating; GetParticles fills at most the buffer length.
                particles[i] = new ParticleSystem.Particle[systems[i].main.maxParticles];
            }
        }

        private void Update()
        {
            if(!_fadingOut)
                return;

            // Starting from 1 at 60 frames per second, each frame removes about 0.033, so alpha
            // passes zero after roughly 30 frames, about half a second.
            _alpha -= Time.deltaTime * 2f;
            if (_alpha <= 0f)
            {
                foreach (var ps in systems)
                {
                    if (ps == null)
                        continue;

                    
                    // The final pass sizes a fresh array to the current particleCount instead of
                    // reusing the cached buffer.
                    ParticleSystem.Particle[] pArray = new ParticleSystem.Particle[ps.particleCount];
                    int liveCount = ps.GetParticles(pArray);
                    for (int i = 0; i < liveCount; i++)
                    {
                        Color c = pArray[i].startColor;
                        c.a = 0f;
                        pArray[i].startColor = c;
                    }
                    ps.SetParticles(pArray, liveCount);
                    
                    ps.Stop();
                }

                // The return that follows keeps the fade loop below from running on the frame the
                // object is destroyed.
                Destroy(gameObject);
                return;
            }

            for (int i = 0; i < systems.Length; i++)
            {
                ParticleSystem ps = systems[i];
                if (ps == null)
                    continue;

                int liveCount = ps.GetParticles(particles[i]);

                for (int p = 0; p < liveCount; p++)
                {
                    Color c = particles[i][p].startColor;
                    c.a = _alpha;
                    particles[i][p].startColor = c;
                }

                ps.SetParticles(particles[i], liveCount);
            }
        }
        
        public void Remove()
        {
            _fadingOut = true;
        }
    }
}
