/*
 * Lets the user pick an image file in a Windows Forms dialog, loads it through a coroutine into a
 * UI Image as a sprite, and keeps a JPEG encoding of it so save can write it into the event
 * save-data folder. The coroutine must finish before save has bytes to write, and cancelling the
 * dialog clears the bytes so save does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Scene_Editor
{
	public class PictureLoader : MonoBehaviour
	{
		private Texture2D img;
		public UnityEngine.UI.Image image;

		public Sprite sprite;

		byte[] _data;
		string _fileName;

		// Use this for initialization
		void Start()
		{
			DataPathManager.init();
		}

		// Update is called once per frame
		void Update()
		{
		}

		public void load()
		{
			OpenFileDialog fileDialog = new OpenFileDialog();
			fileDialog.Title = "请选择头像图片";
			fileDialog.Multiselect = false;
			fileDialog.Filter = "图片文件(*.jpg,*.png,*.bmp)|*.jpg;*.png;*.bmp";

			if (fileDialog.ShowDialog() == DialogResult.OK)
			{
				// The stored name always ends in .jpg because save writes JPEG bytes whatever the
				// source format; for example "face.png" becomes "face.jpg".
				_fileName = Path.ChangeExtension(fileDialog.SafeFileName, ".jpg");
				StartCoroutine(GetTexture(("file://" + fileDialog.FileName)));
			}
			else
			{
				_data = null;
			}
		}

		public void save()
		{
			if (_data == null) return;

			string path = DataPathManager.saveData_event;
			// OpenOrCreate followed by SetLength(0) truncates an existing file, so no bytes from a
			// longer earlier file are left at its end.
			FileStream sw = new FileStream(path + _fileName, FileMode.OpenOrCreate);
			sw.SetLength(0);
			BinaryWriter writer = new BinaryWriter(sw);

			writer.Write(_data);
			writer.Close();
			sw.Close();
			sw.Dispose();
		}

		private System.Collections.IEnumerator GetTexture(string url)
		{
			WWW www = new WWW(url);

			yield return www;

			if (www.isDone && www.error == null)
			{
				img = new Texture2D(800, 480);

				img = www.texture;

				sprite = Sprite.Create(img, new Rect(0f, 0f, img.width, img.height), new Vector2(0.5f, 0.5f));

				image.sprite = sprite;

				// _data is set only when the download succeeds, so a failed load leaves the
				// earlier value in place.
				_data = image.sprite.texture.EncodeToJPG();
			}
			www.Dispose();
		}
	}
}
