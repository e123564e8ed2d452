/*
 * Encodes textures to PNG, or to JPEG at quality 90, and posts them as form file fields with WWW,
 * each upload running as a coroutine on the shared helper instance. The callback gets the response
 * body only when the request has no error. Failures are only logged and the callback is not
 * called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyroNor
{
	namespace Utils
	{

		/// <summary>
		/// Posts encoded textures as multipart form uploads. A hidden helper GameObject, kept across
		/// scene loads, is created on first use because static methods cannot start coroutines
		/// themselves.
		/// </summary>
		public class ImageUploader : MonoBehaviour
		{
			/// <summary>
			/// Receives the server's response body as text after a successful upload.
			/// </summary>
			public delegate void ImageUploaderCallback( string data );

			private static ImageUploader mInstance;

			private static ImageUploader Instance
			{
				get
				{
					if ( mInstance == null )
					{
						var go = new GameObject( "__image_uploader_helper__" );
						DontDestroyOnLoad( go );
						mInstance = go.AddComponent<ImageUploader>();
					}
					return mInstance;
				}
			}


			public static void UploadPNG( Texture2D texute, string url, string imagename = "file", ImageUploaderCallback callback = null )
			{
				byte[] data = texute.EncodeToPNG();
				Instance.StartCoroutine( UploadImageData( data, "image/png", "png", url, imagename, callback ) );
			}

			public static void UploadJPEG( Texture2D texute, string url, string imagename = "file", ImageUploaderCallback callback = null )
			{
				byte[] data = texute.EncodeToJPG( 90 );
				Instance.StartCoroutine( UploadImageData( data, "image/jpeg", "jpg", url, imagename, callback ) );
			}

			/// <summary>
			/// All textures go into one form and one request, so the callback runs once; with
			/// baseimagename "file" and three textures the fields are file1, file2 and file3, with
			/// file names file1.jpg to file3.jpg.
			/// </summary>
			public static void UploadJPEGs( Texture2D[] textures, string url, string baseimagename = "file", ImageUploaderCallback callback = null )
			{
				ArrayList images = new ArrayList();
				foreach ( Texture2D texture in textures )
				{
					byte[] data = texture.EncodeToJPG( 90 );
					images.Add( data );
				}

				Instance.StartCoroutine( UploadImagesData( images, "image/jpeg", "jpg", url, baseimagename, callback ) );
			}


			protected static IEnumerator UploadImageData( byte[] image_bytes, string contenttype, string extension, string url, string imagename = "file", ImageUploaderCallback callback = null )
			{
				// The form field is named imagename and the file name adds the extension, e.g.
				// field "file" with file name "file.png".
				string fileName = imagename + '.' + extension;
				WWWForm form = new WWWForm();
				form.AddBinaryData( imagename, image_bytes, fileName );

				WWW upload = new WWW( url, form );

				yield return upload;

				if ( upload.error == null )
				{
					Debug.Log( "[ImageUploader] image upload complete" );
					if ( callback != null ) callback( upload.text );
				}
				else
				{
					Debug.Log( "[ImageUploader] Error during upload: " + upload.error );
				}
				// The request is disposed on both success and failure, after the callback has read
				// upload.text.
				upload.Dispose();
			}

			protected static IEnumerator UploadImagesData( ArrayList images_bytes, string contenttype, string extension, string url, string imagename = "file", ImageUploaderCallback callback = null )
			{
				WWWForm form = new WWWForm();

				int i = 0;
				foreach ( byte[] image_bytes in images_bytes )
				{
					string fileName = imagename + (++i);
					form.AddBinaryData( fileName, image_bytes, fileName + '.' + extension );
				}

				WWW upload = new WWW( url, form );

				yield return upload;

				if ( upload.error == null )
				{
					Debug.Log( "[ImageUploader] images upload complete" );
					if ( callback != null ) callback( upload.text );
				}
				else
				{
					Debug.Log( "[ImageUploader] Error during upload: " + upload.error );
				}
				upload.Dispose();
			}
		}
	}
}
