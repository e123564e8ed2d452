/*
 * Reports app activations and store purchases to the Facebook SDK through one persistent
 * component. The component is found in the scene or created on first use of Instance, and is kept
 * across scene loads. Activation is reported when the component wakes and each time the app
 * resumes from pause, initializing the SDK first if needed.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;


namespace CyroNor
{
	namespace Analytics
	{

		public class FBTracker : MonoBehaviour
		{
			private static FBTracker mInstance;
			public static FBTracker Instance
			{
				get
				{
					if ( mInstance == null )
					{
						mInstance = FindObjectOfType<FBTracker>();
						if ( mInstance == null )
						{
							GameObject go = new GameObject( "FBTracker" );
							mInstance = go.AddComponent<FBTracker>();
							GameObject.DontDestroyOnLoad( go );
						}
					}
					return mInstance;
				}
			}
			public static void DestroyInstance()
			{
				if ( mInstance != null )
				{
					GameObject.Destroy( mInstance.gameObject );
					mInstance = null;
				}
			}


			void Awake()
			{
				// A duplicate component destroys its own GameObject so only one tracker reports
				// activations.
				if ( mInstance != null && mInstance != this )
				{
					Destroy( gameObject );
					return;
				}
				mInstance = this;
				DontDestroyOnLoad( gameObject );

				TrackActivateApp();
			}

			void OnApplicationPause( bool pauseStatus )
			{
				if ( !pauseStatus )
				{
					TrackActivateApp();
				}
			}

			private void TrackActivateApp()
			{
				if ( FB.IsInitialized )
				{
					FB.ActivateApp();
				}
				else
				{
					FB.Init(
						delegate { FB.ActivateApp(); },
						null,
						null
					);
				}
			}

			public void TrackPurchase( Product product )
			{
				Debug.Log( "[FBTracker] TrackPurchase " + System.Convert.ToString( product ) );
				Debug.Log( "[FBTracker] item_id = " + product.definition.id );
				Debug.Log( "[FBTracker] localizedPrice = " + product.metadata.localizedPrice + " " + product.metadata.isoCurrencyCode );

				// A purchase made before the SDK finishes initializing is only logged as an error
				// and never reported. The localized price is converted to float for LogPurchase,
				// e.g. 0.99 with currency USD and item_id set to the product id.
				if ( FB.IsInitialized )
				{
					var parameters = new Dictionary<string, object>();
					parameters[ "item_id" ] = product.definition.id;
					FB.LogPurchase( System.Convert.ToSingle( product.metadata.localizedPrice ), product.metadata.isoCurrencyCode, parameters );
					Debug.Log( "[FBTracker] FB.LogPurchase called" );
				}
				else
				{
					Debug.LogError( "[FBTracker] FB NOT Initialized" );
				}
			}

		}
	}
}
