using UnityEngine;

// Sound and animation helpers of the scenario, with its global speed and volume.
public static class ScenarioUtils
{
    /// <summary>
    /// Global multipliers applied to every speed and volume passed in below.
    /// </summary>
    public static float AnimSpeed = 1;
    public static float SoundVolume = 1;

    // Plays the clip on the main camera's child "Audio:<clip name>" (made on first use; a root object of that name while there is no main camera).
    public static AudioSource PlaySound(AudioClip clip, float volume = 1)
    {
        if (clip == null)
        {
            return null;
        }
        string name = "Audio:" + clip.name;
        Camera cam = Camera.main;
        Transform parent = cam != null ? cam.transform : null;
        // Transform.Find with a plain name looks only at direct children.
        Transform tfm = parent != null ? parent.Find(name) : null;
        if (parent == null)
        {
            // The leading "/" limits the search to root objects. GameObject.Find returns only
            // active objects, so an inactive one leads to a second object being made.
            GameObject root = GameObject.Find("/" + name);
            tfm = root != null ? root.transform : null;
        }
        if (tfm == null)
        {
            tfm = new GameObject(name).transform;
            // With a null parent the new object stays at the root.
            tfm.SetParent(parent, false);
        }
        AudioSource source = tfm.GetComponent<AudioSource>();
        if (source == null)
        {
            source = tfm.gameObject.AddComponent<AudioSource>();
        }
        source.clip = clip;
        source.volume = volume * SoundVolume;
        source.pitch = 1;
        source.loop = false;
        // There is one source per clip name, so replaying a clip restarts it on the same source.
        source.Play();
        return source;
    }
    // Plays the object's animation and its own sound.
    public static void PlayWithSound(GameObject obj, string anim_name, float speed)
    {
        AnimBasic anim = AnimBasic.Create(obj, anim_name);
        if (anim == null)
        {
            return;
        }
        anim.Play(speed * AnimSpeed, false);
        AudioSource source = obj.GetComponent<AudioSource>();
        if (source != null && source.clip != null)
        {
            source.Play();
        }
    }
}
