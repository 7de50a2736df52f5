/*
 * Sprite variant that shrinks itself on higher-density platforms. Awake picks a factor from
 * tk2dSystem.CurrentPlatform, and MakeTexture applies it to the local x and y scale once the base
 * texture exists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValnoNor.CALVOZO
{
    public class CALVOZOScaledSprite : CALVOZOSprite
    {
        private float _scaler = 1f;

        public float scaler{
            get{ return _scaler; }
        }

        public float ScaledWidth
        {
            // On "4x", a 512-pixel-wide texture gives 128.
            get{ return _scaler * Texture.width; }
        }

        public float ScaledHeight
        {
            get{ return _scaler * Texture.height; }
        }

        void Awake()
        {
            switch (tk2dSystem.CurrentPlatform)
            {
                case "2x":
                    _scaler = 0.5f;
                    break;
                case "4x":
                    _scaler = 0.25f;
                    break;
                // Any platform other than "2x" or "4x", including "1x", uses 1.
                default:
                    _scaler = 1f;
                    break;
            }
        }

        protected override void MakeTexture()
        {
            base.MakeTexture();

            var scale = transform.localScale;
            scale.x = _scaler;
            scale.y = _scaler;
            transform.localScale = scale;
        }
    }
}
