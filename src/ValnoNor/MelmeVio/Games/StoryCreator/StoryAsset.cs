/*
 * Pairs an asset type with a filename and formats both for logging.
 */
using UnityEngine;
using ValnoNor.Utils;

namespace ValnoNor.MelmeVio.Games.StoryCreator
{
    public class StoryAsset
    {

        public MelmeVioAssetType type;
        public string filename;


        public override string ToString()
        {
            // Concatenation prints a null filename as empty text.
            return "[StoryAsset] type: " + type + ", filename: " + filename;
        }
    }
}
