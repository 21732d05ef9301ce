/*
 * Exposes public methods that forward to the FinalBossScript found on the parent in Start, and to
 * the camera, blood-magic and sound singletons. Calls made before Start would reach a null
 * fbScript.
 */
using UnityEngine;

public class FinalBossAnimationFunctionsScript : MonoBehaviour
{
	FinalBossScript fbScript;

    // Start is called before the first frame update
    void Start()
    {
		fbScript = transform.parent.GetComponent<FinalBossScript>();
	}

	public void MakeItRain()
    {
		fbScript.MakeItRain();
    }
	public void SpawnEnemies()
    {
		fbScript.SpawnEnemies();
	}
	public void Vomit()
    {
		fbScript.Vomit();
	}
	public void FingerGun()
	{
		fbScript.FingerGun();
	}
	public void StartSprinkle()
	{
		fbScript.StartSprinkle();
	}
	public void StopSprinkle()
	{
		fbScript.StopSprinkle();
	}
	public void Screenshake(float amount)
	{
		CameraScript.instance.Screenshake(amount);
	}

	public void FullyDead()
    {
		// Uses FinalBossScript.instance rather than fbScript to set fullyDead.
		BloodMagicScript.instance.TriggerBloodMagic(new Vector3(transform.position.x, transform.position.y + 5, 0), new Vector3(transform.position.x + 5, transform.position.y + 2, 0));
		FinalBossScript.instance.fullyDead = true;
    }

	public void PlaySound(AudioClip soundToPlay)
	{
		SFX.Play(soundToPlay, new Vector3(transform.position.x, transform.position.y, 0), 0.9f, 1.1f, 0.8f, 1, false, 128);
	}
}
