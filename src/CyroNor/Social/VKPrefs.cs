using UnityEngine;

namespace CyroNor.Social
{
	/// <summary>
	/// Записи в реестре, содержащие данные для входа, server-сайд авторизации и т.д.
	/// </summary>
	public class VKPrefs
	{
		/// <summary>
		/// Идентификатор пользователя
		/// </summary>
		public const string USER_ID = "com.cyronor.social.vk.VKAccessUserId";

		/// <summary>
        /// Токен, полученный из access_token
        /// </summary>
        public const string ACCESS_TOKEN = "com.cyronor.social.vk.VKAccessToken";

        /// <summary>
        /// Дата, после которой access_token истекает (для standalone версии)
        /// </summary>
        public const string ACCESS_TOKEN_EXPIRY_DATE = "com.cyronor.social.vk.VKAccessTokenExpiryDate";

        /// <summary>
        /// Параметные, которые определяют логин-процесс (для standalone)
        /// </summary>
        public const string LOGIN_SETTINGS = "com.cyronor.social.vk.VKLoginSettings";
		
		/// <summary>
		/// Идентификатор альбома приложения
		/// </summary>
		public const string APP_PHOTO_ALBUM_ID = "com.cyronor.social.vk.VKAppPhotoAlbumId";
	}
}
