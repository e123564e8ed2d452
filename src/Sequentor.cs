/*
 * Plays sprites as a looping flipbook at fps frames per second while enabled. It starts again from
 * the first sprite on each enable, because disabling stops the coroutine and time restarts at 0.
 */
using UnityEngine;
using System.Collections;

public class Sequentor : MonoBehaviour
{
    [Range(0,120)]
    public int fps;

    [SerializeField]
    Sprite[] sprites;
    SpriteRenderer spriteRender;

    void Awake()
    {
        if (spriteRender == null)
        {
            spriteRender = GetComponent<SpriteRenderer>();
        }
    }

    public void OnEnable()
    {
        StartCoroutine(SequenceRoutine());
    }

    IEnumerator SequenceRoutine()
    {
        float time = 0;
        while (true)
        {
            time += Time.deltaTime;
            // The frame index comes from elapsed time and wraps around. E.g. at fps 12 with 8
            // sprites, after 1 second the index is 12 % 8 = 4.
            int index = (int)(time * fps) % sprites.Length;
            
            spriteRender.sprite = sprites[index];

            yield return new WaitForEndOfFrame();

        }
    }
}
