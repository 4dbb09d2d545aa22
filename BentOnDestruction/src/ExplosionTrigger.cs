/*
 * Plays a particle explosion and hides the linked meanie object. Two seconds later it stops the
 * effect and, if regenerateMeanie is set, reactivates the meanie.
 */
using UnityEngine;

public class ExplosionTrigger : MonoBehaviour
{

    public ParticleSystem basicExplosion;
    public ClickTrigger meanie;
    public bool regenerateMeanie;
    public float explosionTime;
    private float baseTime;
    

    void Start()
    {
        basicExplosion.Stop();
    }

    public void TriggerExplosion()
    {
        
        basicExplosion.Play();
        meanie.gameObject.SetActive(false);
        // Invoke looks the method up by its name, so renaming KillExplosion breaks this timer.
        Invoke("KillExplosion", 2f);

    }

    public void KillExplosion()
    {
        basicExplosion.Stop();
        if(regenerateMeanie){
            meanie.gameObject.SetActive(true);
        }
        
    }
}
