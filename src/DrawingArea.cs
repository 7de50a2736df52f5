/*
 * Paints onto this object's sprite texture in place, using brush, eraser and glitter stamps that
 * follow the mouse. Start copies the texture's starting pixels, whose alpha later acts as a mask
 * when the area is reset. SetTexture or SetColour builds the brush stamp by way of SetBrush.
 * AddGlitter and ColourGlitter prepare the glitter stamps, and SetGlitter picks between glitter
 * and brush. While the button is down, Update turns the pointer into texture coordinates and
 * queues evenly spaced stamp points. DoDraw then blends those points into the texture in batches,
 * and PlaceGlitter scatters one glitter stamp per tick.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Cam;
using ValnoNor.Sound;
using ValnoNor.InAppPurchasing.Shop;


public class DrawingArea : MonoBehaviour 
{
		/// <summary>
		/// This is the time between batched DoDraw flushes in seconds, so the queued points are
		/// applied and uploaded at most about 20 times a second.
		/// </summary>
		float 						_drawSpeed = 0.05f;
		Texture2D					drawTexture;
		Color[,] 					drawText;
		/// <summary>
		/// These are the offsets from the pointer to the lower-left corner of the brush stamp, set
		/// by SetBrush as minus half the stamp size.
		/// </summary>
		int 						txmin,tymin;
		int 						twid,thgt;
		Texture2D					texture;
		bool						_drawing;	
		SpriteRenderer 				_back;
		float						_drawCount;
		/// <summary>
		/// This is the last stamp corner in texture pixels. The value -100000 means there is no
		/// previous point, so the next point starts a new stroke with no line joining it to an old
		/// one.
		/// </summary>
		int 						lx,ly;
		ArrayList 					_drawPoints 	= new ArrayList();
		bool 						_enabled		= true;
		/// <summary>
		/// Holds the pixels as they were at Start. Its sizes give the bounds that every stamp is
		/// clipped to, and its alpha is restored by resetArea.
		/// </summary>
		Color[,]					originalTex;
		bool						_erasing;
		bool						_glitter=false;
		Color[][,]					glitterTex;
		/// <summary>
		/// Holds the untinted glitter pixels, so ColourGlitter can re-tint them any number of times
		/// from the same alpha.
		/// </summary>
		Color[][,]					origGlitterTex;
		Color 						brushCol = Color.red;
		int							_toolType = -1;
		float						glitterCount;
		float						glitterRate = 0.05f;
		int 						glitterRadius = 15;
		Color						glitterColour=Color.white;
		float						_sndTime;

		void Start()
		{
			_back 					= transform.gameObject.GetComponent<SpriteRenderer>();
			texture					= _back.sprite.texture;
			originalTex = new Color[texture.width, texture.height];
			
			for(int y=0; y<texture.height; y++)
			{
				for (int x=0; x<texture.width; x++) 
				{
					originalTex[x,y] = texture.GetPixel(x,y);
				}
			}
			
			// Only lx is tested as the "no previous point" marker, so ly does not need a sentinel.
			lx=-100000;
		}
		
		public void AddGlitter(Texture2D[] gtex)
		{
			glitterTex = new Color[gtex.Length][,];
			origGlitterTex = new Color[gtex.Length][,];
			
			for(int i=(gtex.Length-1); i>=0; i--)
			{
				Texture2D gt = gtex[i];
				glitterTex[i] = new Color[gt.width, gt.height];
				origGlitterTex[i] = new Color[gt.width, gt.height];
				
				for(int y=0; y<gt.height; y++)
				{
					for (int x=0; x<gt.width; x++) 
					{
						Color tcol = gt.GetPixel(x,y);
						glitterTex[i][x,y] = tcol;
						origGlitterTex[i][x,y] = tcol;
					}
				}
			}
		}
		
		/// <summary>
		/// Replaces each glitter pixel's RGB with col while keeping the alpha taken from
		/// origGlitterTex. AddGlitter must run first.
		/// </summary>
		public void ColourGlitter(Color col)
		{
			for(int i=0; i<glitterTex.Length; i++)
			{
				int wid = glitterTex[i].GetLength(0);
				int hgt = glitterTex[i].GetLength(1);
				
				for(int j=0; j<wid; j++)
				{
					for (int k=0; k<hgt; k++) 
					{
						Color origg = origGlitterTex[i][j,k];
						Color tcol = new Color(col.r, col.g, col.b, origg.a);
						glitterTex[i][j,k] = tcol;
					}
				}
			}
		}
		
		public void SetGlitter(bool val)
		{
			_glitter = val;
		}
		
		/// <summary>
		/// Clears the stroke state too, so turning drawing back on never joins a line to the point
		/// where drawing stopped.
		/// </summary>
		public void SetEnabled(bool val)
		{
			_enabled = val;
			_drawing = false;
			lx = -100000;
			_drawPoints.Clear();
		}
		
		public void SetColour(Color col)
		{
			brushCol = col;
			// Needs drawTexture, so SetTexture must have been called at least once before this.
			SetBrush(col, drawTexture);
		}

		public void SetTool(int toolType)
		{
			_toolType = toolType;
		}
		
		public void SetTexture(Texture2D tex, bool erase = false)
		{
			drawTexture		= tex;
			SetBrush(brushCol, drawTexture);
			_erasing = erase;
			_glitter = false;
		}

		/// <summary>
		/// Makes a stamp tinted with col whose alpha is the brush texture's blue channel times 0.4.
		/// For example, a blue value of 1 gives an alpha of 0.4, and a blue value of 0 gives an
		/// alpha of 0, which is skipped when drawing.
		/// </summary>
		public void SetBrush(Color col, Texture2D tex)
		{
			drawText 				= new Color[tex.width, tex.height];
			
			for(int y=0; y<tex.height; y++)
			{
				for (int x=0; x<tex.width; x++) 
				{
					Color tmpCol 	= tex.GetPixel(x,y);
					float tpos 		= 1.0f;
					tpos 			= (tmpCol.b * 0.4f);
												
					Color newCol 			= new Color(col.r, col.g, col.b, tpos);
					drawText[x,y] 			= newCol; 
					
				}
			}
			
			// For a 32-pixel brush txmin is -16, so adding it to the pointer's pixel puts the
			// stamp's centre on the pointer.
			txmin					= -tex.width/2;
			tymin					= -tex.height/2;
			twid					= tex.width;
			thgt					= tex.height;
		}

		public void resetArea()
		{
			if(texture!=null)
			{
				for(int y=0; y<texture.height; y++)
				{
					for (int x=0; x<texture.width; x++) 
					{
						texture.SetPixel(x,y, Color.white );
						// Paints each pixel white but restores its original alpha, so transparent
						// areas stay transparent and keep blocking paint. The earlier SetPixel to
						// plain white is overwritten by this one.
						Color newCol = new Color(1,1,1,originalTex[x,y].a);
						texture.SetPixel(x,y,newCol );
					}
				}
				
				texture.Apply();
			}
		}
		
		private float ZoomPoint(float pt)
		{
			float tgt = SB_GameCamera.defaultZoom / tk2dCamera.Instance.ZoomFactor;
			
			return (pt/tgt);
		}
		
		public void StopDrawing()
		{
			_drawing = false;
		}


		void Update () 
		{
			if(_enabled)
			{
				if (Input.GetMouseButtonDown(0)) 
				{
					_drawing = true;
					
					Vector3 tempPos	= Camera.main.ScreenToWorldPoint(Input.mousePosition);
					
				}
				else if (Input.GetMouseButtonUp(0)) 
				{
					_drawPoints.Clear();
					_drawing = false;
					lx=-100000;
				}
				
				if(_drawing)
				{
					Vector3 tempPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					
					tempPos.x -= transform.position.x;
					tempPos.y -= transform.position.y;
					
					// After removing the object's position and scale, local units are treated as
					// pixels from the texture centre. Adding half the texture size moves the
					// origin to the texture's corner. For example, the centre of a 512-wide
					// texture with a 32-pixel brush gives 256, minus 16, which is 240.
					tempPos = new Vector3(tempPos.x/transform.localScale.x, tempPos.y/transform.localScale.y,0);
					
					tempPos.x += texture.width/2;
					tempPos.y += texture.height/2;
					
					tempPos.x = (int)tempPos.x+txmin;
					tempPos.y = (int)tempPos.y+tymin;
					
					if(_glitter)
					{
						glitterCount-= Time.deltaTime;
						
						if(glitterCount<=0)
						{
							glitterCount = glitterRate;
							PlaceGlitter(tempPos);
							PlaySnd("Glitter");
						}
					}
					else
					{
						// Steps from the last point toward the current one in unit lengths, so a
						// fast drag leaves no gaps. For example, from (10,10) to (13,14) the
						// distance is 5, the step is (0.6,0.8), and five points are added before
						// the current point itself.
						if(lx!=-100000)
						{
							float x1 = lx;
							float y1 = ly;
							float xdif = tempPos.x-x1;
							float ydif = tempPos.y-y1;
							float mag = Mathf.Sqrt(xdif*xdif+ydif*ydif);
							
							while(mag>=1)
							{
								float xdir = xdif/mag;
								float ydir = ydif/mag;
								
								x1+=xdir;
								y1+=ydir;
								
								_drawPoints.Add(new Vector3(x1, y1));
								
								xdif = tempPos.x-x1;
								ydif = tempPos.y-y1;
								mag = Mathf.Sqrt(xdif*xdif+ydif*ydif);
							}

							ColourAudio();
						}
						
						lx = (int)tempPos.x;
						ly = (int)tempPos.y;
						_drawPoints.Add(tempPos);
						
						_drawCount-= Time.deltaTime;
						
						// Points build up in _drawPoints between flushes, so DoDraw stamps them
						// all and uploads the texture once.
						if(_drawCount<=0)
						{
							_drawCount = _drawSpeed;
							DoDraw();
						}
					}
				}
			}
		}
		
		void ColourAudio()
        {
        }
		
		private void PlaceGlitter(Vector3 gpos)
		{
			// Picks one of the glitter textures at random.
			int rnd = Random.Range(0, glitterTex.GetLength(0));
			
			// Random.Range with integers leaves out its maximum, so with a radius of 15 the offset
			// falls between -15 and 14 on each axis.
			int ex = (int)gpos.x-glitterRadius + Random.Range(0,glitterRadius*2);
			int ey = (int)gpos.y-glitterRadius + Random.Range(0,glitterRadius*2);
			
			// The glitter size is kept local, so the brush's stamp size that DoDraw uses stays as it is.
			int twid 				= glitterTex[rnd].GetLength(0);
			int thgt 				= glitterTex[rnd].GetLength(1);
			
			
			// y walks the stamp's first (width) index and x its second, matching how the arrays
			// were filled with [x,y] from GetPixel.
			for(int y=0; y<twid; y++)
			{
				for (int x=0; x<thgt; x++) 
				{
					if(ex+y>=0 && ey+x>=0 && (ex+y)<originalTex.GetLength(0) && (ey+x)<originalTex.GetLength(1))
					{
						if(glitterTex[rnd][y,x].a>0)
						{	
							Color colora = texture.GetPixel(ex+y, ey+x);
							
							// Only pixels of the canvas with alpha above zero are painted, so
							// transparent areas act as a mask.
							if(colora.a>0)
							{
								Color colorb 				= glitterTex[rnd][y,x];
								// The tint is darkened by how far each stamp channel is below
								// white. The result is then alpha-blended over the existing pixel,
								// with the alpha forced to 1.
								Color newColc 				= new Color( glitterColour.r - (1-colorb.r), glitterColour.g - (1-colorb.g), glitterColour.b - (1-colorb.b), colorb.a);
								float invAlpha 				= 1 - newColc.a;
								Color col 					= new Color( (invAlpha * colora.r) + (newColc.a * newColc.r), (invAlpha * colora.g) + (newColc.a * newColc.g), (invAlpha * colora.b) + (newColc.a * newColc.b), 1);						
								texture.SetPixel(ex+y, ey+x, col);
							}
						}
					}
				}
			}
			
			texture.Apply();
		}
		
		private void DoDraw()
		{
			// Each queued point stamps the whole brush at its corner, clipped to the texture
			// bounds.
			while(_drawPoints.Count>0)
			{
				Vector3 drawpt 				= (Vector3)_drawPoints[0];
				
				int ex = (int)drawpt.x;
				int ey = (int)drawpt.y;
					
				for(int y=0; y<twid; y++)
				{
					for (int x=0; x<thgt; x++) 
					{
						if(ex+y>=0 && ey+x>=0 && (ex+y)<originalTex.GetLength(0) && (ey+x)<originalTex.GetLength(1))
						{
							if(drawText[y,x].a>0)
							{	
								Color colora = texture.GetPixel(ex+y, ey+x);
								
								if(colora.a>0)
								{
									Color colorb 				= drawText[y,x];
									
									// Erasing blends toward white by the stamp's alpha, and a
									// fully opaque stamp pixel sets white outright.
									if(_erasing)
									{
										float invAlpha 				= 1 - colorb.a;
										Color wht 					= Color.white;
								
										if(colorb.a<1)
										{
											Color col 					= new Color( (invAlpha * colora.r) + (colorb.a * wht.r), (invAlpha * colora.g) + (colorb.a * wht.g), (invAlpha * colora.b) + (colorb.a * wht.b), 1);
											texture.SetPixel(ex+y, ey+x, col);
										}
										else
										{
											texture.SetPixel(ex+y, ey+x, wht);
										}
									}
									else
									{
										if(colorb.a<1)
										{
											float invAlpha 				= 1 - colorb.a;
											Color col 					= new Color( (invAlpha * colora.r) + (colorb.a * colorb.r), (invAlpha * colora.g) + (colorb.a * colorb.g), (invAlpha * colora.b) + (colorb.a * colorb.b), 1);
											texture.SetPixel(ex+y, ey+x, col);
										}
										else
										{
											texture.SetPixel(ex+y, ey+x, colorb);
										}
									}
								}
							}
						}
					}
				}
			
				// Remove deletes the first entry equal to drawpt, which is the head that was just
				// read.
				_drawPoints.Remove(drawpt);
			}
			
			// A single Apply after all the points uploads the batch to the GPU at once.
			texture.Apply();
		}
		
		public void FreeMem()
		{
			Resources.UnloadAsset(texture);
		}
		
		void OnDestroy()
		{
			drawTexture 		= null;
			drawText			= null;
			texture				= null;
			_back				= null;
			_drawPoints.Clear(); 
			_drawPoints			= null;
			originalTex			= null;
			glitterTex			= null;
			texture				= null;
			originalTex			= null;
			glitterTex			= null;
			origGlitterTex		= null;
		}
		
		public void PlaySnd(string name)
		{
			SB_SoundManager.instance.PlaySound("Audio/SFX/Games/DrawingBadge/Snd"+name, 1.0f, -1);
		}
}
