/*
 * Gives one API over a clip of a legacy Animation or a state on layer 0 of an Animator. Create
 * tries the Animation first and falls back to the Animator, and each member branches on which one
 * is set. On the Animator path, length and time come from the current state info, so they read 0
 * while another state is current.
 */
using UnityEngine;

// One named animation of an object, played the same way by an Animation or by an Animator.
public class AnimBasic
{
    Animation animation;
    Animator animator;
    string name;
    /// <summary>
    /// Last speed passed to Play. On the Animator path, isPlaying uses its sign to decide which end
    /// of the clip means finished.
    /// </summary>
    float speed = 1;
    WrapMode wrap_mode = WrapMode.Default;

    public static AnimBasic Create(GameObject obj, string clip_name)
    {
        if (obj == null)
        {
            return null;
        }
        Animation animation = obj.GetComponent<Animation>();
        if (animation != null)
        {
            if (string.IsNullOrEmpty(clip_name) && animation.clip != null)
            {
                clip_name = animation.clip.name;
            }
            // A clip missing from the Animation does not fail here: the Animator on the same
            // object is tried with the same name.
            if (!string.IsNullOrEmpty(clip_name) && animation[clip_name] != null)
            {
                AnimBasic anim = new AnimBasic();
                anim.animation = animation;
                anim.name = clip_name;
                return anim;
            }
        }
        Animator animator = obj.GetComponent<Animator>();
        if (animator != null && !string.IsNullOrEmpty(clip_name) && animator.HasState(0, Animator.StringToHash(clip_name)))
        {
            AnimBasic anim = new AnimBasic();
            anim.animator = animator;
            anim.name = clip_name;
            return anim;
        }
        return null;
    }

    public Transform transform
    {
        get
        {
            return animation != null ? animation.transform : animator.transform;
        }
    }
    public bool enabled
    {
        get
        {
            return animation != null ? animation.enabled : animator.enabled;
        }
        set
        {
            if (animation != null)
            {
                animation.enabled = value;
            }
            else
            {
                animator.enabled = value;
            }
        }
    }
    public WrapMode wrapMode
    {
        get
        {
            // On the Animator path the wrap mode is only stored. isPlaying reads it to treat Loop,
            // PingPong and ClampForever as still playing.
            return animation != null ? animation[name].wrapMode : wrap_mode;
        }
        set
        {
            wrap_mode = value;
            if (animation != null)
            {
                animation[name].wrapMode = value;
            }
        }
    }
    // seconds from the clip start
    public float length
    {
        get
        {
            if (animation != null)
            {
                return animation[name].length;
            }
            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
            return info.IsName(name) ? info.length : 0;
        }
    }
    public float time
    {
        get
        {
            if (animation != null)
            {
                return animation[name].time;
            }
            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
            return info.IsName(name) ? info.normalizedTime * info.length : 0;
        }
        set
        {
            if (animation != null)
            {
                animation[name].time = value;
                return;
            }
            float clip_length = length;
            // Restarts the state at a normalized time: 1.5 s on a 3 s state plays from 0.5. When
            // the state is not current, length is 0, so it starts from 0.
            animator.Play(name, 0, clip_length > 0 ? value / clip_length : 0);
        }
    }
    public bool isPlaying
    {
        get
        {
            if (animation != null)
            {
                return animation.IsPlaying(name);
            }
            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
            if (!info.IsName(name) || animator.speed == 0)
            {
                return false;
            }
            if (info.loop || wrap_mode == WrapMode.Loop || wrap_mode == WrapMode.PingPong || wrap_mode == WrapMode.ClampForever)
            {
                return true;
            }
            // Playing backward ends at normalized time 0, and playing forward ends at 1.
            return speed < 0 ? info.normalizedTime > 0 : info.normalizedTime < 1;
        }
    }

    // normalized: the speed is in clip lengths per second
    public void Play(float speed, bool normalized)
    {
        this.speed = speed;
        if (animation != null)
        {
            AnimationState state = animation[name];
            animation.Stop(name);
            // Converts clip lengths per second into playback speed: speed 0.5 on a 4 s clip gives
            // state speed 2, so the clip lasts 2 s.
            state.speed = normalized ? speed * state.length : speed;
            animation.Play(name);
            state.time = speed < 0 ? state.length : 0;
            return;
        }
        animator.Play(name, 0, speed < 0 ? 1 : 0);
        animator.speed = speed;
        if (normalized)
        {
            // Update(0) makes the newly played state current so that length can read it. The speed
            // is then scaled as on the Animation path.
            animator.Update(0);
            animator.speed = speed * length;
        }
    }
    public void Stop()
    {
        if (animation != null)
        {
            animation.Stop(name);
        }
        else
        {
            // Speed 0 stands for stopped, and isPlaying reports false for it.
            animator.speed = 0;
        }
    }
}
