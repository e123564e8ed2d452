/*
 * Scrolls an object along its local axes at a constant speed. Once it passes finish_value on the
 * axis that direction picks, it moves back to a randomized spawn height so it keeps looping.
 * Update does the movement and the check, and Respawn changes only y, keeping the current x and z.
 */
using UnityEngine;

public class BackgroundItem : MonoBehaviour
{

    public enum Direction
    {
        x_minus,
        y_minus,
        z_minus,
        x_plus,
        y_plus,
        z_plus
    }

    public Vector3 spawn_position;
    public Vector3 offset_limit;
    public Vector3 speed;
    public Direction direction = Direction.z_minus;
    public float finish_value;

    public float error;

    Transform mTransform;

	// Use this for initialization
	void Start ()
    {
        mTransform = transform;
	}
	
    void Respawn()
    {
        Vector3 vec = spawn_position;
        vec.x = mTransform.localPosition.x;
        // The new y is spawn_position.y plus a random offset within ±offset_limit.y plus the
        // overshoot. For example, spawn 10, limit 2, random 0.5 and error -0.3 give 10.7.
        vec.y += offset_limit.y * UnityEngine.Random.Range(-1f,1f) + error;
        vec.z = mTransform.localPosition.z;
        mTransform.localPosition = vec;
    }

	// Update is called once per frame
	void Update ()
    {
        mTransform.localPosition += speed * Time.deltaTime;
        if ( 
            (direction == Direction.x_minus && mTransform.localPosition.x < finish_value) ||
            (direction == Direction.y_minus && mTransform.localPosition.y < finish_value) ||
            (direction == Direction.z_minus && mTransform.localPosition.z < finish_value) ||

            (direction == Direction.x_plus && mTransform.localPosition.x > finish_value) ||
            (direction == Direction.y_plus && mTransform.localPosition.y > finish_value) ||
            (direction == Direction.z_plus && mTransform.localPosition.z > finish_value) 
        )
        {
            // The overshoot is measured on y for every direction, including the x and z ones.
            error = mTransform.localPosition.y - finish_value;
            Respawn();
        }
    }
}
