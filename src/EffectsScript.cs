using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Singleton that owns pooled copies of every effect particle system, plus the decaying fire light
/// and explosion damage. Only one instance is expected, since Awake overwrites the static instance.
/// </summary>
public class EffectsScript : MonoBehaviour
{
    //The static instance of this script.
    public static EffectsScript instance;
    //The reference to the blood splatter decal.
    public GameObject bloodSplatterRef;
    //The fires pointlight.
    private Light fireLight;
    //The list that holds all of the particle systems for the muzzle flashes.
    private ParticleSystem[] muzzleFlash;
    //The list that holds all of the particle systems for the big muzzle flashes.
    private ParticleSystem[] muzzleFlashBig;
    //The list that holds all of the particle systems for the hit smokes.
    private ParticleSystem[] smoke;
    //The list that holds all of the particle systems for the hit sparks.
    private ParticleSystem[] sparks;
    //The list that holds all of the particle systems for the foot splashes.
    private ParticleSystem[] footSplash;
    //The list that holds all of the particle systems for the blood splatters.
    private ParticleSystem[] blood;
    //The list that holds all of the particle systems for the blood mists.
    private ParticleSystem[] bloodMist;
    //The list that holds all of the particle systems for the blood mists grey.
    private ParticleSystem[] bloodMistGrey;
    //The list that holds all of the particle systems for the explosions.
    private ParticleSystem[] explosion;
    //The list that holds all of the particle systems for the small explosions.
    private ParticleSystem[] explosionSmall;
    //The list that holds all of the particle systems for the small blood explosions.
    private ParticleSystem[] bloodExplosionSmall;
    //The list that holds all of the particle systems for the white flashes.
    private ParticleSystem[] whiteFlash;
    //The list that holds all of the particle systems for the big white flashes.
    private ParticleSystem[] whiteFlashBig;

    //The explosion sounds.
    public AudioClip[] explosionSounds;
    //Used to prevent explosion sounds from overlapping.
    static float explosionSoundTimestamp = 0;

    /// <summary>
    /// Stops and clears every pooled copy and their children when a checkpoint loads, so no effect
    /// from before the load keeps playing.
    /// </summary>
    void CheckpointLoad()
    {
        // Only the copies made in SetUpParticleSystem are in this list. The first system of each
        // pool is never added, so it is not cleared here.
        foreach(ParticleSystem p in allParticleSystems)
        {
            p.Clear(true);
        }
    }

    //When this instance is input awakened (before the first frame).
    void Awake()
    {
        //Assigns this script to the static instance of this script.
        instance = this;
        //Gets the fire light.
        fireLight = transform.Find("FireLight").GetComponent<Light>();

        //Sets up the muzzle flash particle system and instantiates the 4 copies.
        muzzleFlash = SetUpParticleSystem("MuzzleFlash", 5);
        //Sets up the muzzle flash big particle system and instantiates the 4 copies.
        muzzleFlashBig = SetUpParticleSystem("MuzzleFlashBig", 5);
        //Sets up the smoke particle system and instantiates the 4 copies.
        smoke = SetUpParticleSystem("Smoke", 5);
        //Sets up the sparks particle system and instantiates the 4 copies.
        sparks = SetUpParticleSystem("Sparks", 5);
        //Sets up the foot splash particle system and instantiates the 1 copy.
        footSplash = SetUpParticleSystem("FootSplash", 2);
        //Sets up the blood particle system and instantiates the 1 copy.
        blood = SetUpParticleSystem("Blood", 2);
        //Sets up the blood mist particle system and instantiates the 1 copy.
        bloodMist = SetUpParticleSystem("BloodMist", 2);
        //Sets up the blood mist grey particle system and instantiates the 1 copy.
        bloodMistGrey = SetUpParticleSystem("BloodMistGrey", 2);
        //Sets up the explosion particle system and instantiates the 2 copies.
        explosion = SetUpParticleSystem("Explosion", 3);
        //Sets up the explosion small particle system and instantiates the 2 copies.
        explosionSmall = SetUpParticleSystem("ExplosionSmall", 3);
        //Sets up the blood explosion small particle system and instantiates the 1 copy.
        bloodExplosionSmall = SetUpParticleSystem("BloodExplosionSmall", 2);
        //Sets up the white flash particle system and instantiates the 2 copies.
        whiteFlash = SetUpParticleSystem("WhiteFlash", 3);
        //Sets up the white flash big particle system and instantiates the 2 copies.
        whiteFlashBig = SetUpParticleSystem("WhiteFlashBig", 3);
    }

    /// <summary>
    /// Subscribes in Start rather than Awake, so the checkpoint handler's event is expected to
    /// exist by the time Start runs.
    /// </summary>
    void Start()
    {
        CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoad);
    }
    //Called every frame.
    void Update()
    {
        //If the firelight is enabled.
        if (fireLight.enabled)
        {
            //Grandually makes the firelight's intensity decrease.
            fireLight.intensity *= Mathf.Pow(0.5f, RootScript.timescale);
            // The intensity is halved per unit of timescale and then reduced by a flat 50, so it
            // always reaches zero. Starting at 1000 (strength 2), one frame at timescale 1 gives
            // 1000 * 0.5 - 50 = 450.
            fireLight.intensity -= 50f * RootScript.timescale;
            //If the firelight's intensity hits or drops below 0.
            if (fireLight.intensity <= 0)
            {
                //Disable the fire light comoponent.
                fireLight.enabled = false;
            }
        }
    }
    //Called to set up a particle system with num copies of itself.
    ParticleSystem[] SetUpParticleSystem(string searchPath, int nrOfInstances)
    {
        //List to return of particle systems.
        ParticleSystem[] retList = new ParticleSystem[nrOfInstances];
        //Gets the first particle system.
        retList[0] = transform.Find(searchPath).GetComponent<ParticleSystem>();

        //Iterates nr times more.
        for (int i = 1; i < retList.Length; i++)
        {
            //Instantiates a copy of the the first particle system in the list and caches its component.
            retList[i] = Instantiate(retList[0].gameObject, transform).GetComponent<ParticleSystem>();

            // Each copy is parented to this transform and added here so CheckpointLoad can clear
            // it. nrOfInstances must be at least 1, or retList[0] is out of range.
            allParticleSystems.Add(retList[i]); //Makes sure every copied part. sys. gets cleared when a checkpoint is loaded
        }
        //Returns the list.
        return retList;
    }
    //Called to spawn in a particle system.
    void FireParticleSystem(ParticleSystem[] p, Vector3 pos, Vector3 dir)
    {
        //Makes sure the direction is not zero.
        dir = AdjustDir(dir);

        // The pool is scanned in order, and the first system that is idle or has played for more
        // than 0.05s is restarted. This means a busy effect is reused rather than a new one being
        // allocated.
        bool hasFoundPlaying = false;

        //Iterates through the amount of instances of the p series of particle systems.
        foreach (ParticleSystem i in p)
        {
            //If this instance either not is playing or has an elapsed time of over 0.05s.
            if (i.time > 0.05f || !i.isPlaying)
            {
                //Sets this instance to the given position.
                i.transform.position = pos;
                //Sets this instance to the given direction.
                i.transform.forward = dir;
                //Starts playing this instance.
                i.Play();
                //Breaks the look since we've found an instance of this series.
                hasFoundPlaying = true;
                // Stops at the first reusable instance, so earlier entries in the pool are reused
                // most often.
                break;
            }
        }
        // When every instance started within the last 0.05s, the first one is restarted anyway, so
        // the effect is never dropped.
        if (!hasFoundPlaying)
        {
            //If no instance of the series was found, just "force" the first one.
            p[0].transform.position = pos;
            p[0].transform.forward = dir;
            p[0].Play();
        }
    }
    //Called to make sure that the direction is not zero.
    Vector3 AdjustDir(Vector3 dir)
    {
        // Only a zero x is nudged to 0.01. This keeps transform.forward from being given a zero
        // vector when the input is (0,0,0).
        return new Vector3((dir.x == 0) ? 0.01f : dir.x, dir.y, dir.z);
    }

    /// <summary>
    /// When big is true, the decal is picked from tiles 0-2 (top row). Otherwise it is picked from
    /// 4-7. For example, 5 gives uvBias x = (5 mod 3) * 0.33 = 0.66 and y = 0.66 - 1 * 0.33 = 0.33.
    /// </summary>
    public void BloodSplatter(Vector2 pos, bool big = false)
    {
        //Only happens if blood and gore is turned on.
        if (RootScript.bloodAndGore)
        {
            //Instantiates in the reference blood splatter decal prefab at the given position, with a random rotation and with the visuals object as the parent.
            DecalProjector decalProj = Instantiate(bloodSplatterRef, new Vector3(pos.x, pos.y, 0.125f), Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f)), LvlBuilderScript.instance.visualsHolder.transform).GetComponent<DecalProjector>();
            //Ternary to assign between random small or big decal.
            int randomDecalOffset = big ? UnityEngine.Random.Range(0, 3) : UnityEngine.Random.Range(4, 8);
            //Adjusts the uv bias in x and y.
            decalProj.uvBias = new Vector2((Mathf.Repeat(randomDecalOffset, 3) * 0.33f), 0.66f - (Mathf.Floor(randomDecalOffset / (float)3) * 0.33f));
            //Destroy the splatter on checkpoint load.
            CheckpointHandlerScript.destroyOnCheckpointLoad.Add(decalProj.gameObject);
        }
    }

    /// <summary>
    /// The intensity is 500 times strength, and Update then fades it down. A new call replaces any
    /// fire light that is still fading, because there is only one light.
    /// </summary>
    public void FireLight(Vector3 pos, float strength)
    {
        //Enables the fire light.
        fireLight.enabled = true;
        //Moves the fire light to the given position.
        fireLight.transform.position = pos;
        //Sets the intensity of the fire light to the given strength.
        fireLight.intensity = 500f * strength;
    }

    /// <summary>
    /// Large explosion with camera shake and pushback toward the player. When deliverDamage is set,
    /// it hits every HitScript within damageRadius on layer mask 1224.
    /// </summary>
    public void Explosion(Vector3 pos, Vector3 dir, bool deliverDamage, float damageRadius = 0)
    {

        // The timestamp is static and is shared with the small explosions, so any explosion within
        // 50ms of another one plays no sound.
        if (Time.time > explosionSoundTimestamp + 0.05f) //if no explosion effects have occured in the last 50ms
        {
            //plays a random explosion sound
            SFX.Play(explosionSounds, pos, 0.7f, 1.3f, 0.7f, 1f);
            // Only updated when a sound actually plays, so a steady stream of explosions still
            // gets one sound roughly every 50ms.
            explosionSoundTimestamp = Time.time; 
        }

        //Fires the normal explosion particle effect with the normal direction.
        FireParticleSystem(explosion, pos, dir);
        //Fires the normal firelight.
        FireLight(pos, 2);
        //Screenshakes the main camera with 1.5 intensity.
        CameraScript.instance.Screenshake(1.5f);
        //Pushes the camera back from the centre of the explosion.
        CameraScript.instance.ScreenshakePushback((PlayerScript.instance.transform.position - pos).normalized * 3f);

        //If it was an explosion that delivers damage.
        if (deliverDamage)
        {
            //Iterates through all hitcollider2Ds in the hits list.
            foreach (var g in Physics2D.OverlapCircleAll(pos, damageRadius, 1224))
            {
                //Stores the g collider2D's HitScript component as d.
                var d = g.GetComponent<HitScript>();
                //If that exists.
                if (d)
                {
                    //Do a hit on d, with pos.
                    d.DoHit(true, true, 5f, dir, dir, pos, true, false, null, Mathf.Ceil(Vector2.Distance(d.transform.position, pos)) * 1.5f);
                }
            }
        }
    }

    /// <summary>
    /// Smaller version of Explosion. It is silent unless playSounds is true. When delayImpact is
    /// false, the hit delay is 0 instead of growing with distance.
    /// </summary>
    public void ExplosionSmall(Vector3 pos, Vector3 dir, bool deliverDamage, float damageRadius, bool hurtPlayer = true, bool delayImpact = true, bool playSounds = false)
    {
        if (playSounds && Time.time > explosionSoundTimestamp + 0.05f) //if no explosion effects have occured in the last 50ms
        {
            //plays a random explosion sound
            SFX.Play(explosionSounds, pos, 0.7f, 1.3f, 0.4f, 0.6f);
            explosionSoundTimestamp = Time.time;
        }

        //Fires the small explosion particle effect with the normal direction.
        FireParticleSystem(explosionSmall, pos, dir);
        //Fires the normal firelight.
        FireLight(pos, 2);
        //Screenshakes the main camera with 0.5 intensity.
        CameraScript.instance.Screenshake(0.5f);
        //Pushes the camera back from the centre of the explosion.
        CameraScript.instance.ScreenshakePushback((PlayerScript.instance.transform.position - pos).normalized * 0.5f);

        //If it was an explosion that delivers damage.
        if (deliverDamage)
        {
            // Layer mask 1224 is used when the player can be hurt, and 1216 otherwise. The two
            // masks differ only by the bit worth 8.
            LayerMask mask;

            if (hurtPlayer)
            {
                mask = 1224;
            }
            else
            {
                mask = 1216;
            }

            //Iterates through all hitcollider2Ds in the hits list.
            foreach (var g in Physics2D.OverlapCircleAll(pos, damageRadius, mask))
            {
                //Stores the g collider2D's HitScript component as d.
                var d = g.GetComponent<HitScript>();
                //If that exists.
                if (d)
                {
                    //Do a hit on d, with pos.
                    d.DoHit(true, true, 5f, dir, dir, pos, true, false, null, (delayImpact) ? Mathf.Ceil(Vector2.Distance(d.transform.position, pos)) * 1.5f : 0f);
                }
            }
        }
    }

    /// <summary>
    /// Same as ExplosionSmall but with the blood effect and 3 damage. Hits are blocked by anything
    /// on the solid layer, unless the target itself is a BreakableBlockScript.
    /// </summary>
    public void BloodExplosionSmall(Vector3 pos, Vector3 dir, bool deliverDamage, float damageRadius, bool hurtPlayer = true, bool delayImpact = true, bool playSounds = false)
    {
        if (playSounds && Time.time > explosionSoundTimestamp + 0.05f) //if no explosion effects have occured in the last 50ms
        {
            //plays a random explosion sound
            SFX.Play(explosionSounds, pos, 0.7f, 1.3f, 0.4f, 0.6f);
            explosionSoundTimestamp = Time.time;
        }

        //Fires the small blood explosion particle effect with the normal direction.
        FireParticleSystem(bloodExplosionSmall, pos, dir);
        //Fires the normal firelight.
        FireLight(pos, 2);
        //Screenshakes the main camera with 0.5 intensity.
        CameraScript.instance.Screenshake(0.5f);
        //Pushes the camera back from the centre of the explosion.
        CameraScript.instance.ScreenshakePushback((PlayerScript.instance.transform.position - pos).normalized * 0.5f);

        //If it was an explosion that delivers damage.
        if (deliverDamage)
        {
            LayerMask mask;

            if (hurtPlayer)
            {
                mask = 1224;
            }
            else
            {
                mask = 1216;
            }

            //Iterates through all hitcollider2Ds in the hits list.
            foreach (var g in Physics2D.OverlapCircleAll(pos, damageRadius, mask))
            {
                //Stores the g collider2D's HitScript component as d.
                var d = g.GetComponent<HitScript>();
                //If that exists.
                if (d)
                {
                    //if the script is attatched to a breakableBlckScirpt, or there are no blocks in the way
                    if(g.GetComponent<BreakableBlockScript>() || !Physics2D.Linecast(pos, d.transform.position, (int)LayerMasks.solid))
                    {
                       //Do a hit on d, with pos.
                       d.DoHit(true, true, 3f, dir, dir, pos, false, false, null, (delayImpact) ? Mathf.Ceil(Vector2.Distance(d.transform.position, pos)) * 1.5f : 0f);
                    }
                }
            }
        }
    }
    //Called to spawn in a muzzle flash of the first data series at a given position and direction.
    public void MuzzleFlash(Vector3 pos, Vector3 dir)
    {
        //Fires the muzzleflash at the given position and direction.
        FireParticleSystem(muzzleFlash, pos, dir);
    }
    //Called to spawn in a big muzzle flash of the first data series at a given position and direction.
    public void MuzzleFlashBig(Vector3 pos, Vector3 dir)
    {
        //Fires the muzzleflash big at the given position and direction.
        FireParticleSystem(muzzleFlashBig, pos, dir);
    }
    //Called to spawn in a black smoke of the first data series at a given position and direction.
    public void Smoke(Vector3 pos, Vector3 dir)
    {
        //Fires the smoke at the given position and direction.
        FireParticleSystem(smoke, pos, dir);
    }
    //Called to spawn in spark particles of the first data series at a given position and direction.
    public void Sparks(Vector3 pos, Vector3 dir)
    {
        //Fires the sparks at the given position and direction.
        FireParticleSystem(sparks, pos, dir);
    }
    //Called to spawn in a foot splash particle of the first data series at a given position and direction.
    public void FootSplash(Vector3 pos, Vector3 dir)
    {
        //Fires the foot splash at the given position and direction.
        FireParticleSystem(footSplash, pos, dir);
    }
    //Called to spawn in blood splatters of the first data series at a given position and direction.
    public void Blood(Vector3 pos, Vector3 dir)
    {
        // With blood and gore turned off, sparks and a white flash are shown in place of the blood
        // effect.
        if (RootScript.bloodAndGore)
        {
            FireParticleSystem(blood, pos, dir);
        }
        else
        {
            FireParticleSystem(sparks, pos, dir);
            FireParticleSystem(whiteFlash, pos, dir);
        }
    }
    //Called to spawn in blood mist of the first data series at a given position and direction.
    public void BloodMist(Vector3 pos, Vector3 dir)
    {
        // With blood and gore turned off, smoke is shown in place of the blood mist.
        if (RootScript.bloodAndGore)
        {
            FireParticleSystem(bloodMist, pos, dir);
        }
        else
        {
            FireParticleSystem(smoke, pos, dir);
        }
    }
    //Called to spawn in grey blood mist of the first data series at a given position and direction.
    public void BloodMistGrey(Vector3 pos, Vector3 dir)
    {
        // Unlike BloodMist, this one plays regardless of the blood and gore setting.
        FireParticleSystem(bloodMistGrey, pos, dir);
    }
    //Called to spawn in a white flash of the first data series at a given position and direction.
    public void WhiteFlash(Vector3 pos, Vector3 dir)
    {
        //Fires the white flash at the given position and direction.
        FireParticleSystem(whiteFlash, pos, dir);
    }
    //Called to spawn in a big white flash of the first data series at a given position and direction.
    public void WhiteFlashBig(Vector3 pos, Vector3 dir)
    {
        //Fires the white flash big at the given position and direction.
        FireParticleSystem(whiteFlashBig, pos, dir);
    }

    //Every particle system created by scripts
    List<ParticleSystem> allParticleSystems = new List<ParticleSystem>();
}
