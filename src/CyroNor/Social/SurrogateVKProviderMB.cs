using UnityEngine;

namespace CyroNor.Social
{
	/**
	 * Суррогатный MonoBehaviour для работы с VK API.
	 * Добавлен для того чтобы не приходилось использовать классы саммой SocNet в префабах
	 */
	public class SurrogateVKProviderMB : MonoBehaviour
	{
	}
}
