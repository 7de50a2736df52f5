/*
 * Wraps the base pack downloader so callers can queue packs by ID and get a single completion
 * callback. Each response is handled by status: a new download marks the pack installed in the
 * current profile and saves the profile, and errors are gathered into text. OnDownloadComplete
 * fires only once the queue length is zero, with a success flag, the error text and the response's
 * pack ID.
 */
using System;
using UnityEngine;
using ValnoNor.InAppPurchasing.PackDownloader;  
using ValnoNor.InAppPurchasing.Local;  
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.Controls;
using ValnoNor.User;
using ValnoNor.Data;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.Base;

namespace ValnoNor.Scenes.Shop
{
  public class ShopScenePackDownloader : SB_PackDownloader
  {
    /// <summary>
    /// Called with (success, error text, pack ID); cleared in OnDestroy so no callback outlives the
    /// component.
    /// </summary>
    public Action<bool, string, string> OnDownloadComplete;

    public void DownloadPack(string packID)
    {
      DownloadPack(packID, OnPackDownloadHandler);
    }

    public void DownloadFailedPacks(KeyValueObject failedPacks)
    {
      Debug.LogWarning("DownloadFailedPacks");

      if (failedPacks != null)
      {
        foreach (string k in failedPacks.Keys)
        {
          // The local XML is deleted before each pack is queued again, so the retry does not start
          // from the failed copy.
          SB_LocalPackManager.instance.DeletePackXML(k);
          DownloadPack(k);
        }
      }
    }

    private void OnPackDownloadHandler(SB_PackDownloaderResponse response)
    {
      Debug.LogWarning("OnPackDownloadHandler status: " + response.Status + ", " + response.PackId + ", QueueLength: " + QueueLength);
      Debug.LogWarning(response.Status + ", " + response.PackId);

      if (response.Status == SB_PackDownloaderResponse.DOWNLOAD_QUEUE_EMPTY)
      {
        // Reports only once nothing is left queued. Example: errors "a" and "b" produce "\n\na\nb"
        // with success false; no errors gives success true and an empty string.
        if (QueueLength == 0)
        {
          Debug.LogWarning("response.Errors.Count: " + response.Errors.Count);

          if (response.Errors.Count > 0)
          {
            string errorList = "\n";

            foreach (string packError in response.Errors)
              errorList = errorList + "\n" + packError;

            if (OnDownloadComplete != null)
              OnDownloadComplete.Invoke(false, errorList, response.PackId);
          }
          else if (OnDownloadComplete != null)
            OnDownloadComplete.Invoke(true, string.Empty, response.PackId);
        }
      }
      else if (response.Status == SB_PackDownloaderResponse.PACK_ALREADY_DOWNLOADED || response.Status == SB_PackDownloaderResponse.PACK_DOWNLOAD_SUCCESS)
      {
        // An already-downloaded pack changes nothing; only a fresh download writes "true" under
        // its ID and saves the profile.
        if (response.Status == SB_PackDownloaderResponse.PACK_DOWNLOAD_SUCCESS)
        {
          SB_UserProfileManager.instance.CurrentProfile.installedIAPPacks.SetKeyValue(response.PackId, "true");
          SB_UserProfileManager.instance.SaveProfileData(SB_UserProfileManager.instance.CurrentProfile);
        }
      }
      else if (response.Status == SB_PackDownloaderResponse.PACK_DOWNLOAD_ERROR)
      {
        // Errors are joined with commas, for example "a, b"; they are passed on only if the queue
        // is empty when this response arrives.
        string str = string.Empty;

        foreach (string e in response.Errors)
        {
          Debug.LogError("ERROR " + e);

          if (str.Length > 0)
            str = str + ", ";

          str += e;
        }
        
        if (QueueLength == 0 && OnDownloadComplete != null)
          OnDownloadComplete(false, str, response.PackId);
      }

      if (response.PackXML != null)
      {
          Debug.LogWarning("----------------- PACK XML -----------------");
          MelmeVioPackContents packContents = new MelmeVioPackContents(response.PackXML);
      }
    }

    protected override void OnDestroy()
    {
      OnDownloadComplete = null;
      base.OnDestroy();
    }
  }
}
