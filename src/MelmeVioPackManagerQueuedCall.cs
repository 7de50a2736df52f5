/*
 * A plain record of a deferred pack manager request: a function name, an asset type, a
 * MonoBehaviour, a list callback and an id filter, which is empty by default.
 */
using System;
using System.Collections.Generic;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.User;
using UnityEngine;
using Object = System.Object;

public class MelmeVioPackManagerQueuedCall
{
    public string function;
    public MelmeVioAssetType assetType;
    public MonoBehaviour monobehaviour;
    public Action<List<MelmeVioPackAsset>> callback;
    public string filterById = string.Empty;
}
