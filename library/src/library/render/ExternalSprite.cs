using System.Collections;
using UnityEngine;

namespace library.render
{
	/// <summary>
	/// Downloads the picture at URL and makes a Width x Height sprite of it (at most the picture's size),
	/// shown on this object's SpriteRenderer, or on Image when IsUI. SpriteImage stays null until the
	/// picture has loaded.
	/// </summary>
	public class ExternalSprite : MonoBehaviour
	{
		private string url;
		private Sprite spriteImage;

		public int Width { get; set; }

		public int Height { get; set; }

		public bool IsUI { get; set; }

		public UnityEngine.UI.Image Image { get; set; }

		/// <summary>
		/// Setting the URL starts the download, so Width, Height, IsUI and Image are set first.
		/// </summary>
		public string URL
		{
			get { return url; }
			set
			{
				url = value;
				StartCoroutine(load(value));
			}
		}

		public Sprite SpriteImage
		{
			get { return spriteImage; }
		}

		private IEnumerator load(string source)
		{
			WWW www = new WWW(source);
			yield return www;

			if (www.error != null)
			{
				Debug.LogWarning("Could not load picture " + source + ": " + www.error);
				yield break;
			}

			Texture2D texture = www.texture;
			int w = Width > 0 ? Mathf.Min(Width, texture.width) : texture.width;
			int h = Height > 0 ? Mathf.Min(Height, texture.height) : texture.height;
			spriteImage = Sprite.Create(texture, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100);

			if (IsUI)
			{
				if (Image != null)
					Image.sprite = spriteImage;
			}
			else
			{
				SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
				if (spriteRenderer == null)
					spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
				spriteRenderer.sprite = spriteImage;
			}
		}
	}
}
