/*
 * Shows a preloader image while a texture downloads, then cross-fades from it to the loaded sprite
 * over half a second and deactivates the preloader after the fade. Load resets both images,
 * cancels any earlier download and hands the result to SetTexture. SetTexture can also be called
 * directly with a texture already at hand.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CyroNor
{
	namespace Utils
	{

		public class ImageWithPreloader : MonoBehaviour
		{
			public Image image;
			public Image preloader;

			private Coroutine mLoadRoutine;
			private Coroutine mDisablePreloaderRoutine;

			private readonly static Vector2 center = new Vector2( 0.5f, 0.5f );

			private const float CROSS_FADE_DURATION = 0.5f;

			public void Load( string url, System.Action<Texture2D> callBack = null )
			{
				// Preloader
				image.gameObject.SetActive( false );

				preloader.gameObject.SetActive( true );
				// The image starts fully transparent so its cross-fade rises from zero, while the
				// preloader is fully visible.
				image.canvasRenderer.SetAlpha( 0 );
				preloader.canvasRenderer.SetAlpha( 1 );
				// The fade-out and deactivation an earlier texture left running are stopped, so they
				// cannot hide the preloader while this image loads.
				preloader.CrossFadeAlpha( 1.0f, 0.0f, true );
				if ( mDisablePreloaderRoutine != null ) StopCoroutine( mDisablePreloaderRoutine );

				// Start loading
				if ( mLoadRoutine != null ) SimpleImageLoader.StopLoading( mLoadRoutine );

				mLoadRoutine = SimpleImageLoader.Load( url,
					delegate ( Texture2D tex )
					{
						mLoadRoutine = null;

						SetTexture( tex );

						if ( callBack != null ) callBack( tex );
					}
				);
			}
			public void SetTexture( Texture2D tex )
			{
				// Preloader
				image.gameObject.SetActive( false );

				preloader.gameObject.SetActive( true );
				image.canvasRenderer.SetAlpha( 0 );
				preloader.canvasRenderer.SetAlpha( 1 );

				// Image
				image.sprite = Sprite.Create( texture: tex,
					rect: new Rect( 0.0f, 0.0f, tex.width, tex.height ),
					pivot: center);

				image.gameObject.SetActive( true );
				image.CrossFadeAlpha( 1.0f, CROSS_FADE_DURATION, true );
				preloader.CrossFadeAlpha( 0.0f, CROSS_FADE_DURATION, true );

				if ( mDisablePreloaderRoutine != null )
				{
					StopCoroutine( mDisablePreloaderRoutine );
				}
				// The preloader object is switched off only once the fade has ended; an earlier
				// timer is stopped first so it cannot switch it off midway through this fade.
				mDisablePreloaderRoutine = StartCoroutine( WaitAndSetActive( preloader.gameObject, false ) );
			}

			private IEnumerator WaitAndSetActive( GameObject go, bool value )
			{
				yield return new WaitForSeconds( CROSS_FADE_DURATION );
				go.SetActive( value );
				mDisablePreloaderRoutine = null;
			}

		}
	}
}
