using UnityEngine;

/// <summary>
/// Door the player can pass from one side only: the collider is turned off while the player touches
/// it from the front, and turned back on after they leave.
/// </summary>
public class OneWayDoorScript : MonoBehaviour
{
    BoxCollider2D theCollider;

    HitScript hitScript;

    bool playerTouching;
    bool playerTouchingDoOnce;

    void Start()
    {
        theCollider = GetComponent<BoxCollider2D>();
        hitScript = GetComponent<HitScript>();
    }


    void Update()
    {
        //check if it's passable
        if(!playerTouching)
        {
            Vector2 playerNormal; //normal relative to the player

            if(PlayerScript.instance.IsTransformTouching(transform, out playerNormal))
            {

                //calc dot to find out if the normal hit us from the front or not
                float dot = Vector2.Dot(-playerNormal, transform.right);
                if(dot > 0)
                {
                    playerTouching = true;
                }

            }
        }
        else
        {
            //see if we need to turn off the passable state
            Collider2D checkTouchingCollider = Physics2D.OverlapBox(transform.position, Vector2.one * 3f, 0, 8);
            if(checkTouchingCollider == null) //we're not touching the player anymore?
            {
                playerTouching = false;
            }
        }


        //activate to disable collisions so we can go through
        if(playerTouching) 
        { 
            if(!playerTouchingDoOnce) //passable!
            { 
                theCollider.enabled = false; 
                playerTouchingDoOnce = true; 
            } 
        }
        else //not passable! 
        { 
            if(playerTouchingDoOnce) //we were passable, so reset the state!
            { 
                theCollider.enabled = true; 
                playerTouchingDoOnce = false; 
            } 

            //turn off the hit so it doesn't repeatedly hit when the player touches it
            if(hitScript.hit) 
            { 
                hitScript.hit = false; 
            }
        }
    }
}
