// What the scene and prefab files would hold, as far as a job's code counts or probes it (DESIGN.md: Skeletons).
using System;
using UnityEngine;
using ValnoNor.Controls;
using ValnoNor.Popups;
using ValnoNor.Utils;

namespace Host
{
	public static class Skeletons
	{
		/// <summary>The skeleton of a scene: its root script and the children that the code counts.</summary>
		public static Skeleton ForScene(string scene, Type script)
		{
			Skeleton skeleton = new Skeleton(script);
			switch (scene)
			{
				case "ProfileSelection":
					// the three profile slots, each with its name, picture and delete button
					for (int n = 1; n <= 3; n++)
					{
						string slot = "btn_profile" + n;
						skeleton.Add(slot, typeof(SB_Button))
							.Add(slot + "/name", typeof(SB_TextField))
							.Add(slot + "/pic", typeof(tk2dSprite))
							.Add(slot + "/picture_border")
							.Add(slot + "/custom_pic", typeof(MeshRenderer))
							.Add(slot + "/" + slot + "_delete", typeof(SB_Button));
					}
					break;
				case "ProfilePicture":
					// the avatar carousel: a strip along the screen's width, 150 units high, on a 1200-wide background
					skeleton.Add("Carousel", go => { SB_BaseCarousel carousel = go.GetComponent<SB_BaseCarousel>(); carousel.carouselOffsets = new CarouselOffsets(); carousel.scrollLimits = new ScrollLimits(); }, typeof(SB_BaseCarousel))
						.Add("Carousel/Content")
						.Add("Carousel/CarouselBounds", go => go.transform.localScale = new Vector3(1024f, 150f, 1f))
						.Add("Carousel/CarouselBackground", go => go.GetComponent<tk2dSprite>().scale = new Vector3(12f, 1.5f, 1f), typeof(tk2dSprite))
						.Add("ok_btn", typeof(SB_Button))
						.Add("CameraButton", typeof(SB_Button));
					break;
			}
			return skeleton;
		}

		/// <summary>Prefabs whose root script or children the code expects.</summary>
		public static void RegisterPrefabs()
		{
			Engine.RegisterPrefab("Prefabs/SB_ConfirmProfileDeletePopup_Prefab", new Skeleton(typeof(SB_ConfirmProfileDeletePopup))
				.Add("panel/profile/pic", typeof(tk2dSprite))
				.Add("panel/profile/custom_pic", typeof(MeshRenderer))
				.Add("panel/profile/name", typeof(SB_TextField))
				.Add("panel/ok_btn", typeof(SB_Button))
				.Add("panel/cancel_btn", typeof(SB_Button)));
		}
	}
}
