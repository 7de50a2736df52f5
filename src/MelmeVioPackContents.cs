/*
 * Parses a pack XML document into twelve asset lists, one per category element under "pack". Init
 * calls base.Init before any SetupPackAssets call, and SetupPackAssets reads the inherited _xml
 * field. For each category it parses every matching asset node and then tags the asset's type,
 * chosen by which list it is filling. The properties hand out the list fields themselves, so
 * anything a caller adds or removes changes this object's contents.
 */
using System;
using System.Collections;
using System.Xml;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.Utils;
using UnityEngine;
using Object = System.Object;

public class MelmeVioPackContents : SB_PackContents
{
	/// <summary>
	/// Each list holds parsed assets in document order; bios hold MelmeVioBioAsset instances.
	/// </summary>
	private ArrayList _backgrounds = new ArrayList();
	private ArrayList _colourin = new ArrayList();
	private ArrayList _companions = new ArrayList();
	private ArrayList _doctors = new ArrayList();
	private ArrayList _monsters = new ArrayList();
	private ArrayList _props = new ArrayList();
	private ArrayList _visualEffects = new ArrayList();
	private ArrayList _sounds = new ArrayList();
	private ArrayList _speech = new ArrayList();
	private ArrayList _bios = new ArrayList();
	private ArrayList _monsterMakerParts = new ArrayList();
	private ArrayList _characters = new ArrayList();
	
	
	public MelmeVioPackContents(XmlDocument xml)
	{
		Init(xml);
	}
	
	/// <summary>
	/// The lists are never cleared, so each call appends to whatever they already hold.
	/// </summary>
	protected override void Init(XmlDocument xml)
	{
		base.Init(xml);
		
		// Some XML names differ from the fields: "colourin" fills _colourin, "effects" fills
		// _visualEffects and "monstermaker" fills _monsterMakerParts.
		SetupPackAssets("pack/backgrounds/asset", _backgrounds);
		SetupPackAssets("pack/colourin/asset", _colourin);
		SetupPackAssets("pack/companions/asset", _companions);
		SetupPackAssets("pack/doctors/asset", _doctors);
		SetupPackAssets("pack/monsters/asset", _monsters);
		SetupPackAssets("pack/props/asset", _props);
		SetupPackAssets("pack/effects/asset", _visualEffects);
		SetupPackAssets("pack/sounds/asset", _sounds);
		SetupPackAssets("pack/speech/asset", _speech);
		SetupPackAssets("pack/bios/asset", _bios);
		SetupPackAssets("pack/monstermaker/asset", _monsterMakerParts);
		SetupPackAssets("pack/characters/asset", _characters);
	}
	
	protected override void SetupPackAssets(string assetPath, ArrayList arr)
	{
		// A path with no matching nodes gives an empty list and adds nothing.
		XmlNodeList assetNodes = _xml.SelectNodes(assetPath);
		foreach (XmlNode assetNode in assetNodes)
		{
            MelmeVioPackAsset dpa = new MelmeVioPackAsset();
            // Bios need the MelmeVioBioAsset subclass, and it has to be created before ParseXML so
            // that its own fields get parsed.
            if (arr == _bios)
            {
                dpa = new MelmeVioBioAsset();
            }
            dpa.ParseXML(assetNode);
			
			// The type is picked by reference equality between arr and the fields. A list that is
			// none of the twelve leaves type at its default. Because this runs after ParseXML, the
			// tag set here is the value the asset keeps.
			if (arr == _backgrounds)
			{
				dpa.type = MelmeVioAssetType.Background;
			}
			else if (arr == _colourin)
			{
				dpa.type = MelmeVioAssetType.ColouringIn;
			}
			else if (arr == _companions)
			{
				dpa.type = MelmeVioAssetType.Companion;
			}
			else if (arr == _doctors)
			{
				dpa.type = MelmeVioAssetType.Doctor;
			}
			else if (arr == _monsters)
			{
				dpa.type = MelmeVioAssetType.Monster;
			}
			else if (arr == _props)
			{
				dpa.type = MelmeVioAssetType.Prop;
			}
			else if (arr == _visualEffects)
			{
				dpa.type = MelmeVioAssetType.VisualEffect;
			}
			else if (arr == _sounds)
			{
				dpa.type = MelmeVioAssetType.SoundEffect;
			}
			else if (arr == _speech)
			{
				dpa.type = MelmeVioAssetType.SpeechBubble;
			}
			else if (arr == _bios)
			{
				dpa.type = MelmeVioAssetType.Biography;
			}
			else if (arr == _monsterMakerParts)
			{
				dpa.type = MelmeVioAssetType.MonsterMakerParts;
			}
			else if (arr == _characters)
			{
				dpa.type = MelmeVioAssetType.AllCharacters;
			}
			// Each asset goes in whether or not its type branch matched.
			arr.Add(dpa);
		}
	}
	
	/// <summary>
	/// Returns the live field rather than a copy; the other eleven properties do the same.
	/// </summary>
	public ArrayList Backgrounds
	{
		get { return _backgrounds; }
	}
	
	public ArrayList ColourIn
	{
		get { return _colourin; }
	}

	public ArrayList Companions
	{
		get { return _companions; }
	}
	
	public ArrayList Doctors
	{
		get { return _doctors; }
	}
	
	public ArrayList Monsters
	{
		get { return _monsters; }
	}
	
	public ArrayList Props
	{
		get { return _props; }
	}
	
	public ArrayList VisualEffects
	{
		get { return _visualEffects; }
	}
	
	public ArrayList Sounds
	{
		get { return _sounds; }
	}
	
	public ArrayList SpeechBubbles
	{
		get { return _speech; }
	}
	
	public ArrayList Bios
	{
		get { return _bios; }
	}

	public ArrayList MonsterMakerParts
	{
		get { return _monsterMakerParts; }
	}

	public ArrayList Characters
	{
		get { return _characters; }
	}
	
	/// <summary>
	/// Builds the base text, then for each category a header with its count, such as "Backgrounds:
	/// (2) \n", followed by one line per asset.
	/// </summary>
	public override string ToString()
	{
		string str = base.ToString();
		
		str += "Backgrounds: (" + Backgrounds.Count + ") \n";
		// Each loop casts its elements to MelmeVioPackAsset, so only those assets should ever be
		// added to the lists.
		foreach (MelmeVioPackAsset bkAsset in Backgrounds)
		{
			str += bkAsset.ToString() + "\n";
		}
		
		str += "ColourIn: (" + ColourIn.Count + ") \n";
		foreach (MelmeVioPackAsset ciAsset in ColourIn)
		{
			str += ciAsset.ToString() + "\n";
		}

		str += "Companions: (" + Companions.Count + ") \n";
		foreach (MelmeVioPackAsset cpanAsset in Companions)
		{
			str += cpanAsset.ToString() + "\n";
		}
		
		str += "Doctors: (" + Doctors.Count + ") \n";
		foreach (MelmeVioPackAsset docAsset in Doctors)
		{
			str += docAsset.ToString() + "\n";
		}
		
		str += "Monsters: (" + Monsters.Count + ") \n";
		foreach (MelmeVioPackAsset monsterAsset in Monsters)
		{
			str += monsterAsset.ToString() + "\n";
		}

		str += "Props: (" + Props.Count + ") \n";
		foreach (MelmeVioPackAsset propsAsset in Props)
		{
			str += propsAsset.ToString() + "\n";
		}

		str += "Visual Effects: (" + VisualEffects.Count + ") \n";
		foreach (MelmeVioPackAsset visfxsAsset in VisualEffects)
		{
			str += visfxsAsset.ToString() + "\n";
		}

		str += "Sounds: (" + Sounds.Count + ") \n";
		foreach (MelmeVioPackAsset sfxAsset in Sounds)
		{
			str += sfxAsset.ToString() + "\n";
		}

		str += "SpeechBubbles: (" + SpeechBubbles.Count + ") \n";
		foreach (MelmeVioPackAsset speechAsset in SpeechBubbles)
		{
			str += speechAsset.ToString() + "\n";
		}

		str += "Bios: (" + Bios.Count + ") \n";
		foreach (MelmeVioPackAsset bfsAsset in Bios)
		{
			str += bfsAsset.ToString() + "\n";
		}

		str += "MonsterMakerParts: (" + MonsterMakerParts.Count + ") \n";
		foreach (MelmeVioPackAsset mmp in MonsterMakerParts)
		{
			str += mmp.ToString() + "\n";
		}

		str += "Characters: (" + Characters.Count + ") \n";
		foreach (MelmeVioPackAsset chp in Characters)
		{
			str += chp.ToString() + "\n";
		}
		
		return str;
	}
}
