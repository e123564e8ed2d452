//Общий для всех эффектов скрипт, который двигает их 
using UnityEngine;

/// <summary>
/// Moves an effect in a straight line at a constant world-space velocity every frame.
/// </summary>
public class MITMover : MonoBehaviour, MITIPoolable
{
	
	private bool poolable = true;//Можно ли поместить в пул	
	public bool Poolable
	{
		get
		{
			return poolable;
		}
		set
		{
			poolable = value;
		}
	}
	
	
	/// <summary>
	/// Hides the Component.transform property with a cached field.
	/// </summary>
	public Transform transform;//Трансформ
	public Vector3 directSpeed;//Скорость

	private Vector3 position;//Позиция

	void Awake()
	{
		transform = GetComponent<Transform>();//Кешируем трансформ
		position = transform.position;//Текущее состояние
	}

	void Update()
	{
		// Scaled by deltaTime, so directSpeed is in units per second. Starts from the transform, so
		// a move made by other code (a pooled effect placed anew) is kept.
		position = transform.position + directSpeed * Time.deltaTime;//Меняем позицию
		transform.position = position;//Устанавливаем ее
	}
}
