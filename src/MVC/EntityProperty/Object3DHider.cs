/*
 * Fades every renderer under this object in from transparent over about one second, then offers
 * fixed alpha levels. Awake caches the renderers, including inactive ones, sets
 * _TransparentSortPriority to 50 wherever a material has it, and hides everything. Update then
 * raises alpha by deltaTime each frame until the counter passes 1. LowAlpha, FullAlpha and Hide
 * write 0.3, 1 and 0 directly, but during the fade-in Update overwrites them on the next frame.
 */
using UnityEngine;
using Renderer = UnityEngine.Renderer;

namespace MVC.EntityProperty
{
    public class Object3DHider: MonoBehaviour
    {
        private Renderer[] _mRenderes;
        private bool _inited;
        private float _fadeInAlpha = 0;
        private static readonly int SortingPriority = Shader.PropertyToID("_TransparentSortPriority");

        void Awake()
        {
            _mRenderes = GetComponentsInChildren<Renderer>(true);

            foreach (var r in _mRenderes)
            {
                foreach (var m in r.materials)
                {
                    if (m.HasProperty(SortingPriority))
                    {
                        m.SetInt(SortingPriority, 50);
                    }
                }
            }

            Hide();
        }
    
        public void LowAlpha()
        {
            SetAlphaForAll(0.3f);
        }
    
        public void FullAlpha()
        {
            SetAlphaForAll(1f);
        }

        public void Hide()
        {
            SetAlphaForAll(0);
        }

        private void Update()
        {
            if (!_inited)
            {
                SetAlphaForAll(_fadeInAlpha);
                _fadeInAlpha += Time.deltaTime;
            
                if (_fadeInAlpha >= 1f)
                {
                    _inited = true;

                }
            }
        }

        /// <summary>
        /// Renderer.materials returns per-renderer material instances, so these alpha changes do
        /// not touch other objects sharing the same material asset.
        /// </summary>
        private void SetAlphaForAll(float alpha)
        {
            foreach (var r in _mRenderes)
            {
                foreach (var m in r.materials)
                {
                    Color c = m.color;
                    c.a = alpha;
                    m.color = c;
                }
            }
        }
    }
}
