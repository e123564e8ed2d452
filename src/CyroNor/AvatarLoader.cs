/*
 * Puts social profile avatars into UI images, reusing the texture already stored on the profile or
 * downloading it through SimpleImageLoader. A scene instance only supplies the preloader sprite
 * shown during a download, and any second instance destroys itself in Awake. For plain Images a
 * static dictionary keeps one pending download per Image. The ImageWithPreloader overload hands
 * the download to that component and only stores the texture on the profile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Social;

namespace CyroNor
{
	namespace Utils
	{

		public class AvatarLoader : MonoBehaviour
		{
			private static AvatarLoader mInstance;
			public static Sprite PreloaderSprite
			{
				get { return mInstance == null ? null : mInstance.preloader; }
			}

			public Sprite preloader;
			private static Dictionary<Image, Coroutine> mLoadRoutines;

			private void Awake()
			{
				if ( mInstance != null )
				{
					Destroy( gameObject );
					return;
				}
				mInstance = this;
			}


			public static void LoadAvatar( Image image, SocialUserProfile profile )
			{
				if ( image == null ) return;

				if ( profile.loaded_photo_small != null )
				{
					SetAvatar( image, profile.loaded_photo_small );
					return;
				}

				// Show loading progress
				if ( PreloaderSprite != null )
				{
					image.sprite = PreloaderSprite;
				}

				if ( mLoadRoutines == null ) mLoadRoutines = new Dictionary<Image, Coroutine>();

				// A newer request for the same Image cancels the older download, so a late texture
				// cannot replace the newer avatar.
				if ( mLoadRoutines.ContainsKey( image ) )
				{
					SimpleImageLoader.StopLoading( mLoadRoutines[ image ] );
				}

				mLoadRoutines[ image ] = SimpleImageLoader.Load( profile.photo_small,
					delegate ( Texture2D tex )
					{
						mLoadRoutines.Remove( image );
						profile.loaded_photo_small = tex;
						SetAvatar( image, tex );
					}
				);
			}
			public static void SetAvatar( Image image, Texture2D tex )
			{
				Sprite newSprite = Sprite.Create( texture: tex,
					rect: new Rect( 0.0f, 0.0f, tex.width, tex.height ),
					pivot: new Vector2( 0.5f, 0.5f ) );

				image.sprite = newSprite;
				image.gameObject.SetActive( true );
			}

			public static void LoadAvatar( ImageWithPreloader image, SocialUserProfile profile )
			{
				if ( image == null ) return;

				if ( profile.loaded_photo_small != null )
				{
					image.SetTexture( profile.loaded_photo_small );
					return;
				}

				image.Load( profile.photo_small,
					delegate ( Texture2D tex )
					{
						profile.loaded_photo_small = tex;
					}
				);
			}

		}
	}
}
