/*
 * Tests the pack manager: the default pack installs in the background on first run and answers
 * requests made meanwhile, asset lists can be asked for by type, id or file, a tile shows its lock
 * and gets a thumbnail, downloads install packs per profile, and numbers read from packs do not
 * depend on the device's culture. Answer keeps the latest callback list in _answer, so each
 * assertion sees the most recent answer, and callback requests made during the install need
 * Engine.Run before they are answered.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using ValnoNor.CALVOZO;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.Scenes;
using ValnoNor.Scenes.Shop;
using ValnoNor.User;
using Xunit;

namespace Tests
{
	public class PackTests : HostTest
	{
		/// <summary>
		/// Null until a callback has arrived.
		/// </summary>
		List<MelmeVioPackAsset> _answer;

		void Answer(List<MelmeVioPackAsset> assets) { _answer = assets; }

		void InstallDefaultPack()
		{
			Load("Splash");
			MelmeVioPackManager.instance.CheckDefaultPackInstalled(Scene<SB_SplashScene>());
			Engine.Run(2f);
		}

		[Fact]
		public void TheFirstRunInstallsTheDefaultPackInTheBackgroundThenAnswersWhatWaited()
		{
			Load("Splash");
			// The first check returns false; the list request made during the install is held, so
			// _answer stays null until the engine runs.
			Assert.False(MelmeVioPackManager.instance.CheckDefaultPackInstalled(Scene<SB_SplashScene>()));
			MelmeVioPackManager.instance.GetPackAssetList(MelmeVioAssetType.Biography, Answer);
			Assert.False(MelmeVioPackManager.instance.DefaultPackInstalled());
			Assert.Null(_answer);

			Engine.Run(2f);
			Assert.True(MelmeVioPackManager.instance.DefaultPackInstalled());
			Assert.True(File.Exists(Path.Combine(Data, "assets", "colourin", "colour_rocket_lines.png")));
			Assert.Equal(5, _answer.Count);
			Assert.True(MelmeVioPackManager.instance.CheckDefaultPackInstalled(Scene<SB_SplashScene>()));
		}

		[Fact]
		public void AssetsComeByTypeIdOrFileAndATileShowsTheLockAndAThumbnailMadeOnce()
		{
			InstallDefaultPack();
			// Among all five biographies, bio_monster2 is the one that is locked, and its subtype
			// places it among the monsters.
			MelmeVioPackManager.instance.GetPackAssetList(MelmeVioAssetType.Biography, Answer, "");
			Assert.Equal(new[] { "bio_monster2" }, _answer.FindAll(a => a.locked).ConvertAll(a => a.id));
			Assert.Equal(MelmeVioAssetType.Monster, _answer.Find(a => a.id == "bio_monster2").subtype);

			// Asking by id returns both of that character's assets, while asking by one file
			// returns just the asset that holds it.
			MelmeVioPackManager.instance.GetPackAssetList(MelmeVioAssetType.Doctor, Answer, "doctor1");
			Assert.Equal(2, _answer.Count);
			List<MelmeVioPackAsset> pose = MelmeVioPackManager.instance.GetPackAssetList(MelmeVioAssetType.Doctor, "characters/doctor1_pose2.png");
			Assert.Equal("doctor1", Assert.Single(pose).id);

			MelmeVioPackManager.instance.GetPackAssetList(MelmeVioAssetType.Background, Answer);
			MelmeVioPackAsset castle = _answer.Find(a => a.id == "bg_castle");
			MelmeVioSwipeMenuItem tile = new GameObject("tile").AddComponent<MelmeVioSwipeMenuItem>();
			// Setting the item shows the lock and writes a c_ prefixed thumbnail 256 pixels wide
			// beside the background.
			tile.SetMelmeVioItem(castle);
			Engine.Run(0.1f);
			Assert.True(tile.transform.Find("Lock").gameObject.activeSelf);
			Assert.True(File.Exists(Path.Combine(Data, "assets", "backgrounds", "c_bg_castle.png")));
			CALVOZOScaledSprite sprite = tile.transform.Find("Content").GetComponentInChildren<CALVOZOScaledSprite>();
			Assert.True(sprite.LoadedSuccessfully);
			Assert.Equal(256, sprite.Texture.width);
		}

		[Fact]
		public void ADownloadUnpacksThePackForTheProfileAndAPackTheServerLacksIsOneError()
		{
			InstallDefaultPack();
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(1);
			ShopScenePackDownloader downloader = new GameObject("downloader").AddComponent<ShopScenePackDownloader>();
			List<string> reports = new List<string>();
			downloader.OnDownloadComplete = (success, errors, packId) => reports.Add(success + errors);
			// Both downloads are started before any runs, and a single report covers them: it
			// fails and names pack9, while pack2 installs.
			downloader.DownloadPack("pack2");
			downloader.DownloadPack("pack9");
			Engine.Run(0.5f);

			string report = Assert.Single(reports);
			Assert.StartsWith("False", report);
			Assert.Contains("pack9", report);
			Assert.DoesNotContain("pack2", report);
			Assert.True(File.Exists(Path.Combine(Data, "assets", "backgrounds", "bg_moon.png")));
			Assert.Equal("true", SB_UserProfileManager.instance.GetProfileVO(1).installedIAPPacks.GetValue("pack2"));
			SB_PackManager.instance.CheckDownloadedPacks();
			Assert.True(SB_PackManager.instance.GetPackItemAtIndex(1).downloaded);

			MelmeVioPackManager.instance.GetPackAssetList(MelmeVioAssetType.Background, Answer);
			Assert.False(_answer.Find(a => a.id == "bg_moon").locked);
			// The pack was installed for profile 1, so for profile 2 the moon background is still
			// locked.
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(2);
			MelmeVioPackManager.instance.GetPackAssetList(MelmeVioAssetType.Background, Answer);
			Assert.True(_answer.Find(a => a.id == "bg_moon").locked);
		}

		[Fact]
		public void ASpeechBubblesTextBoxAndPlaceReadWithADecimalPointOnADeviceThatWritesADecimalComma()
		{
			InstallDefaultPack();
			CultureInfo.CurrentCulture = new CultureInfo("nb-NO");
			MelmeVioPackManager.instance.GetPackAssetList(MelmeVioAssetType.SpeechBubble, Answer);
			MelmeVioPackAsset round = _answer.Find(a => a.id == "speech_round");
			// Values written with decimal points in the pack still read as 0.7, 0.5 and 10 under a
			// culture that uses commas.
			Assert.Equal(new[] { 0.7f, 0.5f, 10f }, new[] { round.BodyFontWidthPercent, round.BodyFontHeightPercent, round.YPos });
		}
	}
}
