/*
 * Base UI widget that caches its RectTransform and child Animator and initializes its animation
 * list in Awake. It starts the list on enable when playOnAwake is set and the list has clips,
 * steps it each Update while playing, and stops and resets it on disable.
 */
using UnityEngine;

public class MITUIWidjet : MonoBehaviour
{
    [HideInInspector]
    public RectTransform myRectTransform;

    public MITWidjetType type = MITWidjetType.Button;

    public MITGUIAnimations animations;

    [HideInInspector]
    public Animator animator;

    virtual protected void Awake()
    {
        myRectTransform = GetComponent<RectTransform>();
        animator = GetComponentInChildren<Animator>();
        animations.Init(this);
    }

    virtual protected void Start()
    {
        // empty
    }

    virtual protected void Update()
    {
        AnimationPlay();
    }

    private void AnimationPlay()
    {
        if (animations.isPlaying)
        {
            animations.Play();
        }
    }

    virtual protected void OnEnable()
    {
        if (!animations.IsEmpty && animations.playOnAwake)
        {
            animations.Start();
        }
    }

    virtual protected void OnDisable()
    {
        animations.Stop();
    }
}
