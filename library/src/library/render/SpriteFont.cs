/*
 * Builds rows of digit sprites as child GameObjects under a given parent to show integers on
 * screen. The constructor caches ten score and ten level digit sprites from the SpriteCollection.
 * The public builders all pass through buildTextFromInt, which lays digits out left to right, can
 * add one comma sprite and can center the row. Created objects may be recorded in spriteContainer,
 * which this class only ever adds to.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace library.render {
	public class SpriteFont{

		/// <summary>
		/// Picks which cached digit set, scorenumbers or levelnumbers, a row is drawn with.
		/// </summary>
		public enum TextType : int 
		{
			score = 0,
			level = 1
		}
		
		
		private const float standardscale = 1.0f;
		
		private SpriteCollection spriteCollection;
		
		private Sprite[] levelnumbers;
		private Sprite[] scorenumbers;

		/// <summary>
		/// Holds every digit built with keep set, plus every comma and every x sprite.
		/// </summary>
		public List<GameObject> spriteContainer;

		public SpriteFont(SpriteCollection spriteColl)
		{
			spriteCollection = spriteColl;
			
			spriteContainer = new List<GameObject>();
			
			levelnumbers = new Sprite[10];
			scorenumbers = new Sprite[10];
			
			// Digit d is stored at index d, so a parsed character of the value string indexes
			// straight into the array.
			for (int i = 0; i < 10; i++) {
				levelnumbers[i] = spriteCollection.GetSprite("level_"+i+"::1");
				scorenumbers[i] = spriteCollection.GetSprite("score_"+i+"::1");
			}
		}
		
		public void buildScoreText(Transform parent, int score)
		{
			// Score rows are kept, centered and drawn at 0.8 scale.
			buildTextFromInt(score, parent, new Vector3(-0.06f,0f,-0.1f), TextType.score, 0.8f, true, true);			
		}

		public void buildBallsRemaining(Transform parent, int score, Vector3 offset)
		{
			GameObject xtext = new GameObject("XText");
			SpriteRenderer xsprite = xtext.AddComponent<SpriteRenderer>();
			xsprite.sprite = spriteCollection.GetSprite("score_x::1");
			xtext.transform.parent = parent;
			xtext.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			xtext.transform.localPosition = offset;
			
			spriteContainer.Add(xtext);

			// The digits start right of the x by half plus a third of its width, and 0.01 higher;
			// an x 0.3 wide puts them 0.25 to its right.
			buildTextFromInt (score, parent, offset + new Vector3(xsprite.sprite.bounds.size.x/2.0f+xsprite.sprite.bounds.size.x/3.0f, 0.01f, 0f), TextType.score, 1.0f, true, false);			
		}
		
		//what we need to do is make sure that the localscale is standardized to 1.0f
		//we just move the character
		public void buildTextFromInt(int value,Transform parent,Vector3 pos, TextType textType, float localscale = 1.0f,bool keep = false, bool centerText = false)
		{
			string valueString = value.ToString();
			bool comma = false;
			//if 4-digit number, add a comma between [123,456]
			if(value > 999){
				comma = true;
			}
			
			
			Vector3 curPos = pos;
			
			// Centering raises the row by half the scaled height of the 0 sprite of the chosen
			// set.
			if(centerText){
				if(textType == TextType.score){
					curPos.y += scorenumbers[0].bounds.size.y/2.0f*localscale;
				}else{
					curPos.y += levelnumbers[0].bounds.size.y/2.0f*localscale;
				}
			}
			
			float width = 0.0f;
			float totalWidth = 0.0f;
			List<GameObject> row = new List<GameObject>();
			for (int i = 0; i < valueString.Length; i++ ) {
				
				GameObject number = new GameObject("value_"+valueString[i]);
				number.transform.parent = parent;
				row.Add(number);
				SpriteRenderer numberSprite = number.AddComponent<SpriteRenderer>();
				if(textType == TextType.level){
					numberSprite.sprite = levelnumbers[Int32.Parse(valueString[i].ToString())];
				}else{
					numberSprite.sprite = scorenumbers[Int32.Parse(valueString[i].ToString())];
				}
				
				number.transform.localScale = new Vector3(localscale,localscale,localscale);
				number.transform.localPosition = curPos;
				
				// Each digit advances the pen by three quarters of its sprite width, scaled; a 0.4
				// wide sprite at scale 0.8 moves it 0.24.
				width = numberSprite.sprite.bounds.size.x/2.0f+numberSprite.sprite.bounds.size.x/4.0f;
				totalWidth += width*localscale;
				curPos += new Vector3(width*localscale,0,0);
				
				if(keep){
					spriteContainer.Add(number);
				}
				
				//add in the comma
				if(valueString.Length-3 == i && comma){
					GameObject commaText = new GameObject("value_,");
					commaText.transform.parent = parent;
					SpriteRenderer commaSprite = commaText.AddComponent<SpriteRenderer>();
					commaSprite.sprite = spriteCollection.GetSprite("score_comma::1");
					
					// The comma is centred 0.06 below the bottom of the digit row.
					commaText.transform.localPosition = new Vector3(number.transform.localPosition.x-0.01f,number.transform.localPosition.y-numberSprite.sprite.bounds.size.y/2.0f*localscale-0.06f,0f);

					spriteContainer.Add(commaText);
					row.Add(commaText);
				}
			}
			
			if(centerText){
				// Centring shifts only the objects of this call, by half the scaled total width.
				foreach (GameObject number in row) {
					if(number != null){
						number.transform.position = new Vector3(number.transform.position.x - totalWidth/2.0f,number.transform.position.y,number.transform.position.z);
					}
				}
			}
		}
		
		
		

	}
}
