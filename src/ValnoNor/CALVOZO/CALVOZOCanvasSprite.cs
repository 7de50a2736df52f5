/*
 * Shows a loaded texture as a UI Image on a canvas, sizing its RectTransform from the texture and
 * exposing size, position, rotation and scale through that transform. Init must run first, because
 * every geometry member reads the RectTransform it caches. When the base class builds the texture,
 * MakeTexture wraps it in a Sprite for the Image, sizes the rect and raises OnCanvasSpriteCreated.
 * The rect sizing, corner query and pixel hit test all double texture dimensions when
 * tk2dSystem.CurrentPlatform is "1x", so one texture pixel covers two local units on that
 * platform. ToXML and ToString write the current geometry using invariant-culture numbers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Globalization;
using ValnoNor.Utils;

namespace ValnoNor.CALVOZO
{
    public class CALVOZOCanvasSprite : CALVOZOSprite
    {
        private RectTransform _rect;
        private Image _image;

        /// <summary>
        /// The on canvas sprite created.
        /// 
        /// Happens after the sprite has been created and texture created. But before
        /// the callback if there is a callback. Can be used to inject anymore code
        /// or setup for whatever.
        /// </summary>
        public System.Action<CALVOZOCanvasSprite> OnCanvasSpriteCreated;

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public float Width
        {
            // The getter includes local scale and drops the sign of a mirrored axis, while the
            // setter writes the unscaled sizeDelta. With scale x 2, setting 100 on a rect whose
            // anchors don't stretch reads back as 200.
            get{ return Math.Abs(_rect.rect.width * Scale.x); }
            set { _rect.sizeDelta = new Vector2(value, _rect.sizeDelta.y); }
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public float Height
        {
            get{ return Math.Abs(_rect.rect.height * Scale.y); }
            set { _rect.sizeDelta = new Vector2(_rect.sizeDelta.x, value); }
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public Vector2 Position
        {
            get{ return _rect.localPosition; }
            set { _rect.localPosition = value; }
        }

        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        /// <value>The rotation.</value>
        public float Rotation
        {
            // RectTransform.eulerAngles is the world rotation, so any parent rotation is included.
            // The setter keeps the existing x and y angles.
            get{ return _rect.eulerAngles.z;} 
            set {
                var rot = _rect.eulerAngles;
                rot.z = value;
                _rect.eulerAngles = rot;
            }
        }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        /// <value>The scale.</value>
        public Vector2 Scale
        {
            get{ return _rect.localScale;}
            set{ _rect.localScale = value;}
        }

        /// <summary>
        /// Gets the rect transform.
        /// </summary>
        /// <value>The rect.</value>
        public RectTransform RectTransform
        {
            get{ return _rect; }
        }

        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <value>The bounds.</value>
        public Bounds Bounds
        {
            // Built from the local rect, so unlike Width and Height it ignores both scale and
            // position.
            get{ return new Bounds(_rect.rect.center, _rect.rect.size); }
        }

        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <value>The size.</value>
        public override Vector2 Size
        {
            get{ return new Vector2(Width, Height);}
        }

        /// <summary>
        /// Init the specified data and callback.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="callback">Callback.</param>
        public override void Init(UnityEngine.Object data, System.Action<CALVOZOSprite> callback = null)
        {
            _data   = data;
            _callback = callback;

            _rect = gameObject.GetComponent<RectTransform>();
            _image = gameObject.GetComponent<Image>();
        }

        /// <summary>
        /// Gets the rect.
        /// </summary>
        /// <returns>The rect.</returns>
        /// <param name="scale">Scale.</param>
        public Rect GetRect(float scale = 1)
        {
            // The rect is centered on the world position. Width 200 with scale 0.5 gives a width
            // of 100 and x = position.x - 50.
            var width = Width*scale;
            var height = Height*scale;

            var x = RectTransform.position.x - (width*0.5f);
            var y = RectTransform.position.y - (height*0.5f);

            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// Hits the test point. Axis aligned bounds test.
        /// </summary>
        /// <returns><c>true</c>, if test point was hit, <c>false</c> otherwise.</returns>
        /// <param name="point">Point.</param>
        /// <param name="scale">Scale.</param>
        public bool HitTestPoint(Vector2 point, float scale = 1f)
        {
            // Abs keeps the rect positive even for a negative scale argument. The test is
            // axis-aligned and ignores rotation, and points on the edges count as inside.
            var width = Math.Abs(Width*scale);
            var height = Math.Abs(Height*scale);
            
            var x = RectTransform.position.x - (width*0.5f);
            var y = RectTransform.position.y - (height*0.5f);

            var rect = new Rect(x, y, width, height);

            if (point.x >= rect.xMin && point.x <= rect.xMax && point.y >= rect.yMin && point.y <= rect.yMax) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the transformed corners.
        /// </summary>
        /// <returns>The transformed corners.</returns>
        public ArrayList GetTransformedCorners(){
            // Corners are returned in local order bottom-left, bottom-right, top-left, top-right,
            // as world-space points from TransformPoint.
            var pixScale = 1f;
            if(tk2dSystem.CurrentPlatform == "1x"){
                pixScale = 2f;
            }

            var coords = new ArrayList();
            coords.Add( transform.TransformPoint( new Vector2( -(Texture.width/2f*pixScale), -(Texture.height/2f*pixScale) ) ) );
            coords.Add( transform.TransformPoint( new Vector2( Texture.width/2f*pixScale, -(Texture.height/2f*pixScale) ) ) );
            coords.Add( transform.TransformPoint( new Vector2( -(Texture.width/2f*pixScale), Texture.height/2f*pixScale ) ) );
            coords.Add( transform.TransformPoint( new Vector2( Texture.width/2f*pixScale, Texture.height/2f*pixScale ) ) );
            
            return coords;
        }

        /// <summary>
        /// Pixel hit test points.
        /// </summary>
        /// <param name="point">Point.</param>
        /// <param name="scale">Scale.</param>
        public bool PixelHitTestPoint(Vector2 point, float scale = 1f){
            // A world point is mapped to texture pixels in three steps. It is moved into local
            // space, then halved on "1x" to undo the doubling in MakeTexture, then shifted by half
            // the texture so the center becomes a bottom-left origin. For a 64 by 64 texture,
            // local (-10, 5) becomes pixel (22, 37).
            var localspace = transform.InverseTransformPoint(point);

            if(tk2dSystem.CurrentPlatform == "1x"){
                localspace = new Vector2(localspace.x / 2, localspace.y / 2);
            }

            localspace = new Vector2(localspace.x + Texture.width/2f, localspace.y + Texture.height/2f);
            
            // The cast truncates toward zero, so a local coordinate of -0.5 becomes pixel 0 and
            // passes the bounds checks below.
            int texX = (int)localspace.x;
            int texY = (int)localspace.y;
            
            if(texX < 0){
                return false;
            }
            if(texY < 0){
                return false;
            }
            if(texX >= Texture.width){
                return false;
            }
            if(texY >= Texture.height){
                return false;
            }
            
            // Any nonzero alpha counts as a hit. GetPixel needs a texture that is readable from
            // script.
            if(Texture.GetPixel(texX, texY).a > 0){
                return true;
            }
            return false;
        }

        protected override void MakeTexture()
        {
            // The base step runs first; the code below reads Texture and _texture afterwards.
            base.MakeTexture();

            var width = Texture.width;
            var height = Texture.height;
            
            if(_image != null)
            {
                // The pivot sits at the center with one pixel per unit, so the Image's sprite
                // matches the rect size in pixels.
                _sprite = Sprite.Create(_texture, new Rect(0,0, width, height), new Vector2(0.5f, 0.5f), 1);
                _image.sprite = _sprite;
            }

            // On "1x" the rect is twice the texture size: a 100 by 50 texture gives a sizeDelta of
            // 200 by 100.
            if(tk2dSystem.CurrentPlatform == "1x"){
                width *= 2;
                height *= 2;
            }

            _rect.sizeDelta = new Vector2(width, height);

            Vector2 scale = transform.localScale;
            // A zero x and y scale is replaced with 1, so the new sprite is not collapsed to
            // nothing.
            if(scale == Vector2.zero)
            {
                scale.x = 1;
                scale.y = 1;
            }

            transform.localScale = scale;
            // This is raised after the sprite, size and scale are in place, so listeners see the
            // final geometry.
            if(OnCanvasSpriteCreated != null){
                OnCanvasSpriteCreated(this);
            }
        }

        public string ToXML(string injectNodes = "")
        {
            var toString = string.Empty;
            
            toString += "\t\t\t<sprite>\n";
            
            // injectNodes is inserted verbatim just inside the sprite element, before the asset
            // node.
            if (injectNodes.Length > 0) {
                toString += injectNodes;
            }
            
            toString += "\t\t\t\t<asset file=\"" + AssetName + "\"/>\n";
            // Invariant culture keeps '.' as the decimal separator in every locale. Width and
            // Height here include scale, and scale is also written in its own node.
            toString += "\t\t\t\t<size width=\""+Width.ToString(CultureInfo.InvariantCulture)+"\" height=\""+Height.ToString(CultureInfo.InvariantCulture)+"\" />\n";
            toString += "\t\t\t\t<position x=\""+Position.x.ToString(CultureInfo.InvariantCulture)+"\" y=\""+Position.y.ToString(CultureInfo.InvariantCulture)+"\" />\n";
            toString += "\t\t\t\t<rotation z=\""+Rotation.ToString(CultureInfo.InvariantCulture)+"\" />\n";
            toString += "\t\t\t\t<scale x=\""+Scale.x.ToString(CultureInfo.InvariantCulture)+"\" y=\""+Scale.y.ToString(CultureInfo.InvariantCulture)+"\" />\n";
            
            toString += "\t\t\t</sprite>\n";
            
            return toString;
        }

        public string ToString()
        {
            // The values are comma-separated in this order: asset file name, width, height, x, y,
            // rotation, scale x, scale y.
            var toString = AssetFileName + "," 
                + Width.ToString(CultureInfo.InvariantCulture) + "," 
                + Height.ToString(CultureInfo.InvariantCulture) + "," 
                + Position.x.ToString(CultureInfo.InvariantCulture) + "," 
                + Position.y.ToString(CultureInfo.InvariantCulture) +"," 
                + Rotation.ToString(CultureInfo.InvariantCulture) + "," 
                + Scale.x.ToString(CultureInfo.InvariantCulture) + "," 
                + Scale.y.ToString(CultureInfo.InvariantCulture);

            return toString;
        }

        protected override void OnDestroy()
        {
            // The cached component references and the listener are dropped before the base cleanup
            // runs.
            if (_rect != null)
            {
                _rect = null;
            }

            if (_image != null)
            {
                _image = null;
            }

            OnCanvasSpriteCreated = null;

            base.OnDestroy();
        }
    }
}
