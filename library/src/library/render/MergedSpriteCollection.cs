/*
 * Packs sprites drawn from several sprite collections into one runtime texture atlas and serves
 * them under their original names. Names are first registered in sourceCollection, which maps each
 * sprite name to a SpriteCollection shared by all names from the same sheet and bundle. Every
 * GetSprite or GetNewSprite call counts the name in usageCache. rebuildSheet packs either a given
 * name list or, when none is given, the names counted since the last rebuild. After a rebuild,
 * GetSprite serves packed names from the atlas, creating each Sprite lazily, and falls back to the
 * source collection for names that were not packed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace library.render
{
	/// <summary>
	/// 
	/// this class can be instantiated in 2 ways.... 
	/// 
	/// 1) you can call the constructor with no parameters and manually add collections w/ sprites via addCollection
	/// and then call rebuildSheet to generate the atlas...
	/// this is useful if you create/manipulate collections at runtime & want the optimizations this class provides (fewer drawcalls)
	/// 
	/// 2) you can call the array-based constructor and then call rebuildSheet(textureWidth,textureHeight,entries)
	/// this needs the collection and bundle arrays to be at least the length of the spriteNames array
	/// 
	/// </summary>
	public class MergedSpriteCollection : SpriteCollection
	{
		/// <summary>
		/// Maps each registered sprite name to the collection that holds it; several names can
		/// point to the same SpriteCollection instance.
		/// </summary>
		private Dictionary<string,SpriteCollection> sourceCollection;
		/// <summary>
		/// Counts requests per sprite name. It is created on first use and replaced with an empty
		/// dictionary by each rebuildSheet, so a rebuild with null entries packs only the names
		/// requested since the previous rebuild.
		/// </summary>
		private Dictionary<string,int> usageCache;
		private Texture2D atlas;
		private Dictionary<string,Sprite> mergedSprites;
		/// <summary>
		/// Holds the destination rect, normalised pivot and pixels-per-unit for each packed name;
		/// GetSprite turns these into Sprites on first request and keeps them in mergedSprites.
		/// </summary>
		private Dictionary<string,SpriteTemplate> mergedSpriteTemplates;
		/// <summary>
		/// Number of source pixels copied into the atlas by the current rebuild; it feeds only the
		/// fill statistics that rebuildSheet logs.
		/// </summary>
		private int texelCounter;
		
		private TextureFormat textureFormat = TextureFormat.ARGB32;
		private FilterMode filterMode = FilterMode.Bilinear;
		
		public MergedSpriteCollection():base()
		{
			sourceCollection = new Dictionary<string,SpriteCollection>();
		}
		
		public MergedSpriteCollection(string[] spriteNames, string[] collectionNames, string[] bundleNames):base()
		{
			sourceCollection = new Dictionary<string,SpriteCollection>();
			for(int i=0;i<spriteNames.Length;i++)
			{
				string name = spriteNames[i];
				string collection = collectionNames[i];
				string bundle = bundleNames[i];
				
				addCollection(name,collection,bundle);
			}
		}
		
		public void clearSourceCollection()
		{
			sourceCollection = new Dictionary<string,SpriteCollection>();
		}
		
		/// <summary>
		/// Registers every sprite name of an existing collection under that collection's sheet and
		/// bundle; returns true when at least one name was new.
		/// </summary>
		public bool addCollection(SpriteCollection collection)
		{
			string bundle = collection._bundleName;
			string sheet = collection._sheetName;
			string[] names = collection.getSpriteNames();
			bool res = false;
			for(int i=0;i<names.Length;i++)
			{
				res |= addCollection(names[i],sheet,bundle);
			}
			return res;
		}
		
		/// <summary>
		/// A sprite name can be registered once; a repeat returns false and keeps the first
		/// mapping. Names from the same sheet reuse one pooled SpriteCollection, and a null bundle
		/// matches a pooled collection of that sheet in any bundle, so adding "a" then "b" from
		/// sheet "ui" creates one collection for both.
		/// </summary>
		public bool addCollection(string sprite, string collection, string bundle)
		{
			if(!sourceCollection.ContainsKey(sprite))
			{
				SpriteCollection collPointer = null;
				foreach(KeyValuePair<string,SpriteCollection> kvp in sourceCollection)
				{
					SpriteCollection value = kvp.Value;
					if(collection == value.sheetName)
					{
						if(bundle == null || bundle == value.bundleName)
						{
							collPointer = value;
							break;
						}
					}
				}
				
				//collection not found in pool.... create it
				if(collPointer == null)
				{
					collPointer = new SpriteCollection(collection,bundle);
				}
				sourceCollection.Add(sprite,collPointer);
				return true;
			}
			else{
				return false;
			}
		}
		
		protected override void init()
		{
		}
		
		private int updateUsage(string name)
		{
			if(usageCache == null)
			{
				usageCache = new Dictionary<string,int>();
			}
			
			if(usageCache != null)
			{
				if(usageCache.ContainsKey(name))
				{
					usageCache[name]=usageCache[name]+1;
				}
				else {
					usageCache[name]=1;
				}
			}
			return usageCache[name];
		}
		
		/// <summary>
		/// Returns the atlas sprite when rebuildSheet packed the name, otherwise the sprite from
		/// its source collection; returns null with a warning when the name was never registered.
		/// </summary>
		public override Sprite GetSprite(string name)
		{
			updateUsage(name);
			
			// atlas stays null until the first rebuildSheet, so before that every request goes to
			// the source collections.
			if(atlas != null)
			{
				if(mergedSprites.ContainsKey(name))
				{
					return mergedSprites[name];
				}
				else if (mergedSpriteTemplates.ContainsKey(name)){
					SpriteTemplate st = mergedSpriteTemplates[name];
					Sprite sprite = Sprite.Create(atlas,st.destRect,st.pivot,st.ppu);
					sprite.name = st.name;
					
					mergedSprites[name] = sprite;
					return sprite;
				}
			}
			
			if(sourceCollection.ContainsKey(name))
			{
				SpriteCollection coll = sourceCollection[name];
				if(coll.GetSprite(name)==null)
				{
					Debug.LogWarning("sprite exists in collection, but is null: " + name);
				}
				return coll.GetSprite(name);
			}
			else
			{
				Debug.LogWarning("Attempting to access a sprite that doesn't exist: " + name + " in source collection");
				return null;
			}
		}
		
		public override bool containsSprite(string name)
		{
			return sourceCollection.ContainsKey(name);
		}
		
		/// <summary>
		/// Bypasses the atlas and always asks the source collection; the name must already be
		/// registered, since the dictionary is indexed directly.
		/// </summary>
		public override Sprite GetNewSprite(string name)
		{
			updateUsage(name);
			SpriteCollection coll = sourceCollection[name];
			return coll.GetNewSprite(name);
		}
		
		public void setFilterMode(FilterMode mode)
		{
			filterMode = mode;
		}
		
		public void setTextureFormat(TextureFormat format)
		{
			textureFormat = format;
		}
		
		public IList<String> getUsageList()
		{
			IList<String> keys = new List<string>();
			if(usageCache != null)
			{
				foreach(KeyValuePair<string,int> kvp in usageCache)
				{
					keys.Add(kvp.Key);
				}
			}
			return keys;
		}
		
		/// <summary>
		/// Packs sprites left to right in rows with a 1-pixel gap. A new row starts when the next
		/// sprite would reach the right edge, and packing stops at the first sprite that would
		/// reach the top edge. With a 256-pixel wide sheet and 32x32 sprites, the first lands at
		/// (1,1) and the next at (34,1). This continues until dx + 32 &gt;= 255, when dx returns to
		/// 0 and dy rises by 33.
		/// </summary>
		public void rebuildSheet(int txWidth,int txHeight, IList<string> entries)
		{
			
			// Every atlas pixel starts with alpha 0, so the gaps between packed sprites are fully
			// transparent.
			Color clear = new Color(1.0f,0,1,0.0f);
			
			// A mip chain is requested only for trilinear filtering.
			atlas = new Texture2D(txWidth,txHeight,textureFormat,filterMode == FilterMode.Trilinear);
			atlas.filterMode = filterMode;
			
			for(int x = 0; x < txWidth; x++)
			{
				for(int y = 0; y < txHeight; y++)
				{
					atlas.SetPixel(x,y,clear);
				}
			}
			mergedSprites = new Dictionary<string,Sprite>();
			mergedSpriteTemplates = new Dictionary<string,SpriteTemplate>();
			
			int padding=1;
			int dx = padding;
			int dy = padding;
			int maxRowHeight=0;
			
			texelCounter = 0;
			int packed = 0;
			
			
			List<Sprite> packingList = new List<Sprite>();
			
			if(entries == null)
			{
				entries = new List<string>();
				if(usageCache != null)
				{
					foreach(KeyValuePair<string,int> kvp in usageCache)
					{
						entries.Add(kvp.Key);
					}
				}
			}
			
			// Every entry must be registered in sourceCollection at this point, since it is looked
			// up without a check.
			foreach(string name in entries)
			{
				SpriteCollection coll = sourceCollection[name];
				
				Sprite src = coll.GetSprite(name);
				packingList.Add(src);
			}
			
			
			// Sorting by height, then width, puts sprites of equal height next to each other, so a
			// row's height follows its sprites closely. The tallest sprites come last and are the
			// first left out when the sheet fills up.
			packingList.Sort(new SpriteComparator());
			
			// The packing order is rebuilt from the sorted sprites' own names.
			entries = new List<string>();
			for(int i = 0; i < packingList.Count; i++)
			{
				entries.Add(packingList[i].name);
			}
			
			// Usage counting restarts with each rebuild.
			usageCache = new Dictionary<string,int>();
			
			foreach(string name in entries)
			{
				if(!(sourceCollection.ContainsKey(name)))continue;
				
				SpriteCollection coll = sourceCollection[name];
				
				Sprite src = coll.GetSprite(name);
				
				Rect r = src.rect;
				if(dx + r.width >= txWidth - padding)
				{	
					dx = 0;
					dy += (maxRowHeight + padding);
					maxRowHeight = 0;
				}
				
				// Once a sprite would not fit vertically, packing stops. Names that were not
				// packed get no template, and GetSprite keeps serving them from their source
				// collection.
				if(dy + r.height >= txHeight - padding)break;
				
				SpriteTemplate st = packToAtlas(atlas,src,dx,dy);
				st.name = name;
				
				mergedSpriteTemplates[name] = st;
				
				packed++;
				
				dx += (int)r.width + padding;
				if(r.height > maxRowHeight)maxRowHeight = (int)r.height;
			}
			
			// pFillEq is the share of the whole sheet covered by sprite pixels, while pFillEff
			// counts only the height the rows reached. For example, 16384 texels in a 256x256
			// sheet give 25%, and if the rows reach a height of 128, pFillEff gives 50%.
			float pFillEq = ((float)texelCounter / (float) (txWidth * txHeight))*100f;
			float pFillEff = ((float)texelCounter / (float) (txWidth * (dy + maxRowHeight)))*100f;
			
			Debug.Log("Dest sheet contains " + texelCounter + " texels " + pFillEq + "% full, " + pFillEff + "% eff packed " + packed + " of " + entries.Count);
			
			// SetPixel and SetPixels change only the CPU-side copy; Apply uploads the finished
			// atlas to the GPU.
			atlas.Apply();
		}
		
		/// <summary>
		/// Copies one sprite's pixels to (dx,dy) and returns its template; the source texture must
		/// be readable for GetPixels to succeed.
		/// </summary>
		private SpriteTemplate packToAtlas(Texture2D atlas, Sprite src, int dx, int dy)
		{
			Texture2D srcTx = src.texture;
			Rect r = src.rect;
			Vector2 pv = src.pivot;
			
			Rect dr = new Rect(r);
			dr.x = dx;
			dr.y = dy;
			
			// Copies exactly the rect, so a sprite reaching its texture's edge stays inside it.
			Color[] srcpixles = srcTx.GetPixels((int)r.x,(int)r.y,(int)r.width,(int)r.height);
			
			texelCounter += srcpixles.Length;
			
			atlas.SetPixels(dx,dy,(int)r.width,(int)r.height,srcpixles);
			
			// Sprite.pivot is measured in pixels from the rect's corner, while Sprite.Create takes
			// a 0..1 pivot, so a pivot of (16,16) in a 32x32 sprite becomes (0.5,0.5).
			Vector2 pivot = new Vector2(pv.x/r.width,pv.y/r.height);
			
			
			return new SpriteTemplate(){destRect=dr,pivot=pivot,ppu=src.pixelsPerUnit};
		}
		
		
		/// <summary>
		/// Orders ascending by height and, among equal heights, by width; equal sizes compare as 0.
		/// </summary>
		public class SpriteComparator : IComparer<Sprite>
		{
			public SpriteComparator(){}
			
			public int Compare(Sprite a, Sprite b)
			{
				Rect ar = a.rect;
				Rect br = b.rect;
				
				float aw = ar.width;
				float bw = br.width;
				
				float ah = ar.height;
				float bh = br.height;
				
				if(ah < bh){return -1;}
				if(ah > bh){return 1;}
				
				if(aw < bw){return -1;}
				if(aw > bw){return 1;}
				return 0;	
			}
		}
	}
}
