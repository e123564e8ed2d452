/*
 * Pushes the object along world x by ten times the curve's value at progress per second, reading
 * and writing the cached transf.
 */
using UnityEngine;

public class CurveTail : MonoBehaviour {

    public AnimationCurve distortionCurve;


    float progress;
    float startAxis;

    Vector3 currentPosition;

    public Transform transf;
    void OnAwake()
    {
        transf = GetComponent<Transform>();
    }


    void update()
    {
        float moving = distortionCurve.Evaluate(progress);
        currentPosition = transf.position;
        currentPosition += new Vector3(moving * 10 , 0 , 0) * Time.deltaTime;
        transf.position = currentPosition;
    }
}
