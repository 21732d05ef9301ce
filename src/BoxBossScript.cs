/*
 * Drives a box boss whose four corner pieces surround an eye. In Update, curMove, curMoveStage and
 * timer form a state machine that only sets target positions and stretch flags. Shared code after
 * it turns these into corner, foot and scaled C-piece positions, and the body slides along an axis
 * only while fully braced on it. Danger zones around the eye and the four C pieces damage the
 * player. LateUpdate applies damage from child HitScripts, and at zero health a timed shake ends
 * by firing the IO output and disabling the object.
 */
using UnityEngine;

public class BoxBossScript : MonoBehaviour {

	Transform eye;
	Transform iris;
	Transform BTR;
	Transform BBR;
	Transform BBL;
	Transform BTL;
	Transform FVTR;
	Transform FHTR;
	Transform FHBR;
	Transform FVBR;
	Transform FVBL;
	Transform FHBL;
	Transform FHTL;
	Transform FVTL;

	Transform CVR;
	Transform CVL;
	Transform CHT;
	Transform CHB;

	Bounds stretchBounds;

	Vector2 bodyPos;

	/// <summary>
	/// -2 waits for input, -1 is the intro, 0 repeats stalking attacks and 1 is the swoop;
	/// ChangeMove records prevMove only for moves above 0.
	/// </summary>
	int curMove=-2;

	Vector2 prevBodyPos;
	/// <summary>
	/// Offset of each corner from bodyPos on each axis.
	/// </summary>
	Vector2 bodySplitAmount;

	bool stretchHorizontal=false;
	/// <summary>
	/// Stretch amounts ramp toward their flags by 0.04 per timescale unit, so a full extend or
	/// retract takes 25 frames at timescale 1.
	/// </summary>
	float stretchHorizontalAmount=0;
	bool stretchVertical=false;
	float stretchVerticalAmount=0;

	Vector2 targetBodyPos;

	bool nextStretchShouldBeHorizontal=true;

	bool prepareForSwoop=false;

	int attackAttempts=0;

	/// <summary>
	/// Zone 0 is a fixed 6-unit box on the eye; zones 1-4 are rebuilt from the C pieces every
	/// frame.
	/// </summary>
	Bounds[] dangerZones;
	bool hasBeenActivated=false;

	IOScript io;
	BossAreaScript bossArea;
	HitScript[] hitScripts;

	float health;
	const float maxHealth=260;

	bool dead=false;
	float deadTimer=0;
	Vector3 deadPos;
	
	int prevMove;
	int curMoveStage=0;
	bool changeMoveDoOnce=false;
	float timer=0;
	AudioSource servoAudio;

	/// <summary>
	/// A weapon drops each time health falls below 65 times this value, which then decrements; with
	/// 260 max health, this happens at below 195, 130 and 65.
	/// </summary>
	float weaponSpawnHealthRef=3;

	/// <summary>
	/// Always switch moves through here so stage, timer and the once flag start fresh.
	/// </summary>
	void ChangeMove(int moveNr){
		if(curMove>0){
			prevMove=curMove;
		}
		curMove=moveNr;
		curMoveStage=0;
		changeMoveDoOnce=false;
		timer=0;
	}

	void Start () {

		io=GetComponent<IOScript>();
		bossArea=GetComponent<BossAreaScript>();
		hitScripts=GetComponentsInChildren<HitScript>();
		servoAudio=GetComponent<AudioSource>();

		RootScript.nrOfEnemies++;

		eye=transform.Find("Eye");
		iris=eye.Find("Iris");
		BTR=transform.Find("BTR");
		BBR=transform.Find("BBR");
		BBL=transform.Find("BBL");
		BTL=transform.Find("BTL");
		FVTR=transform.Find("FVTR");
		FHTR=transform.Find("FHTR");
		FHBR=transform.Find("FHBR");
		FVBR=transform.Find("FVBR");
		FVBL=transform.Find("FVBL");
		FHBL=transform.Find("FHBL");
		FHTL=transform.Find("FHTL");
		FVTL=transform.Find("FVTL");

		CVR=transform.Find("CVR");
		CVL=transform.Find("CVL");
		CHT=transform.Find("CHT");
		CHB=transform.Find("CHB");

		// The 6-unit starting bounds match the ±3 margins used when stretchBounds is lerped in
		// Update.
		targetBodyPos=bodyPos=transform.position;
		stretchBounds=new Bounds(bodyPos,Vector3.one*6);

		dangerZones=new Bounds[5];
		dangerZones[0].size=new Vector3(6,6,6);
		dangerZones[0].center=eye.transform.position;

		health=maxHealth;

	}	

	public AudioClip mechanicalClickSound;
	float mechanicalClickTimer=0;
	public AudioClip footConnectToWallSound;

	void Update () {

		if(dead){

			deadTimer+=RootScript.timescale;
			// Death lasts 160 timer units. The click timer grows by deadPercentage, so clicks come
			// faster and louder as death nears.
			float deadPercentage=deadTimer/160f;
			mechanicalClickTimer+=deadPercentage*RootScript.timescale;
			if(mechanicalClickTimer>1){
				SFX.Play(mechanicalClickSound, transform.position, 0.5f+1.5f*deadPercentage, 0.6f+1.5f*deadPercentage, 0.4f+deadPercentage, 1f, false, 128);
				mechanicalClickTimer=0;
			}
			// Shake amplitude ramps up to ±0.5 over the first 120 units.
			transform.position=deadPos+new Vector3(Random.Range(-0.5f,0.5f),Random.Range(-0.5f,0.5f))*Mathf.Clamp01(deadTimer/120f);
			if(deadTimer>160){
				io.ActivateOutput();
				EffectsScript.instance.Explosion(eye.position, Vector3.up, false, 10);
				gameObject.SetActive(false);
			}

		}else{

			// Kept to measure the size change for the servo sound.
			Vector2 prevBodySplitAmount=bodySplitAmount;

			if(curMove!=-2){
				CameraScript.instance.FocusOnPos(bossArea.areaBounds.center+Vector3.up*1,new Vector2(0.5f,0.65f),0);
			}

			if(curMove==-2){

				if(io.IsInputActive()){
					servoAudio.Play();
					hasBeenActivated=true;
					ChangeMove(-1);
				}

			}else if(curMove==-1){ //Intro anim
					
				if(!changeMoveDoOnce){
					BossHealthBarScript.instance.DoActivate(I2.Loc.LocalizationManager.GetTranslation("gBoss8"),false);
					changeMoveDoOnce=true;
				}
				timer+=RootScript.timescale;

				// The corners spread and close once in a sine pulse over 30 units, widest at 15.
				bodySplitAmount=Vector2.one*Mathf.Sin(Mathf.Clamp01(timer/30f)*Mathf.PI);
				
				if(timer>30){
					stretchVertical=true;
				}
				if(timer>90){
					ChangeMove(0);
				}

				if(timer<60){
					CameraScript.instance.Screenshake(0.4f);
				}
	
			}else if(curMove==0){

				// Attack attempts reset on every entry into move 0.
				if(!changeMoveDoOnce){
					attackAttempts=0;
					changeMoveDoOnce=true;
				}

				if(curMoveStage==0){

					timer+=RootScript.timescale;
					
					// After 20 units, the target is a point 4 units left of the area's right edge
					// while preparing the swoop, and otherwise the player.
					if(timer>20){

						if(prepareForSwoop){
							targetBodyPos=new Vector2(bossArea.areaBounds.max.x-4,bossArea.areaBounds.center.y);
						}else{
							targetBodyPos=PlayerScript.instance.transform.position;
						}

						// Once the body is within 1 unit of the target on its braced axis, the
						// next brace switches axis: braced vertically means move horizontally
						// next.
						if((stretchVertical && Mathf.Abs(targetBodyPos.y-bodyPos.y)<1) || (stretchHorizontal && Mathf.Abs(targetBodyPos.x-bodyPos.x)<1)){
							nextStretchShouldBeHorizontal=stretchVertical;
							timer=0;
							curMoveStage=1;
						}

					}

				}else if(curMoveStage==1){
					
					timer+=RootScript.timescale;

					// The pulse runs from timer 30 to 60 and is scaled per axis by the stretch
					// amounts, so only braced axes pulse.
					bodySplitAmount=Vector2.one*Mathf.Sin(Mathf.Clamp01((timer-30)/30f)*Mathf.PI);
					bodySplitAmount.x*=stretchHorizontalAmount;
					bodySplitAmount.y*=stretchVerticalAmount;

					if(timer>70){

						stretchHorizontal=true;
						stretchVertical=true;

						// The body waits until both axes are fully extended, then releases the
						// axis it will not move along.
						if(stretchHorizontalAmount>=1 && stretchVerticalAmount>=1){
							CameraScript.instance.Screenshake(0.7f);
							SFX.Play(footConnectToWallSound, transform.position, 1.5f, 2f, 0.6f, 0.8f, false, 128);
							stretchHorizontal=nextStretchShouldBeHorizontal;
							stretchVertical=!nextStretchShouldBeHorizontal;
							timer=0;
							curMoveStage=2;
						}

					}

				}else if(curMoveStage==2){

					// This stage ends once either axis is fully retracted. While preparing, the
					// swoop starts only if vertical is fully extended and horizontal is retracted.
					// The lines after ChangeMove still run but set the same stage and timer.
					if(stretchHorizontalAmount<=0 || stretchVerticalAmount<=0){
						if(prepareForSwoop){
							if(stretchVerticalAmount>=1 && stretchHorizontalAmount<=0){		
								ChangeMove(1);
							}
						}
						attackAttempts++;
						timer=0;
						curMoveStage=0;
						// After the sixth completed cycle, the next targets lead to the swoop
						// position.
						if(attackAttempts>5){
							prepareForSwoop=true;
						}
					}
				}

			}else if(curMove==1){

				if(!changeMoveDoOnce){
					changeMoveDoOnce=true;
				}

				if(curMoveStage==0){

					timer+=RootScript.timescale;
					if(timer>30){
						timer=0;
						curMoveStage=1;
					}

				}else if(curMoveStage==1){

					// Corners split vertically toward half the area height minus 6, by a damped
					// step capped at 0.2 per timescale unit.
					float targetY=bossArea.areaBounds.extents.y-6;

					bodySplitAmount.y+=Mathf.Clamp(Dampen.DampAdd(targetY,bodySplitAmount.y,0.3f),-0.2f*RootScript.timescale,0.2f*RootScript.timescale);
					if(bodySplitAmount.y>=targetY-0.1f){
						stretchHorizontal=true;
						curMoveStage=2;
					}

				}else if(curMoveStage==2){

					// Once braced horizontally, the body lets go vertically (shaking only on the
					// frame the flag drops). After the vertical retract and 30 more units, the
					// target slides left 0.2 per unit until it is 10 units from the left edge.
					if(stretchHorizontalAmount>=1){
						if(stretchVertical){
							CameraScript.instance.Screenshake(0.7f);
							SFX.Play(footConnectToWallSound, transform.position, 1.5f, 2f, 0.6f, 0.8f, false, 128);
						}
						stretchVertical=false;
						if(stretchVerticalAmount<=0){
							timer+=RootScript.timescale;
							if(timer>30){
								targetBodyPos.x-=0.2f*RootScript.timescale;
								if(targetBodyPos.x<bossArea.areaBounds.min.x+10){
									targetBodyPos.x=bossArea.areaBounds.min.x+10;
									timer=0;
									curMoveStage=3;
								}
							}
						}
					}

				}else if(curMoveStage==3){

					timer+=RootScript.timescale;
					if(timer>30){

						targetBodyPos.x=bossArea.areaBounds.center.x;
						// Move on once the body is within 0.1 of the area's center x.
						if(Mathf.Abs(bodyPos.x-targetBodyPos.x)<0.1f){
							timer=0;
							curMoveStage=4;
						}

					}

				}else if(curMoveStage==4){

					timer+=RootScript.timescale;
					if(timer>20){

						// The body braces vertically, releases horizontally, then collapses the
						// vertical split. The extra 0.01 per unit plus Max makes it reach exactly
						// 0 and return to move 0.
						stretchVertical=true;

						if(stretchVerticalAmount>=1){
							if(stretchHorizontal){
								CameraScript.instance.Screenshake(0.7f);
								SFX.Play(footConnectToWallSound, transform.position, 1.5f, 2f, 0.6f, 0.8f, false, 128);
							}
							stretchHorizontal=false;
							if(stretchHorizontalAmount<=0){

								bodySplitAmount.y+=Mathf.Clamp(Dampen.DampAdd(0,bodySplitAmount.y,0.3f),-0.2f*RootScript.timescale,0.2f*RootScript.timescale);
								bodySplitAmount.y=Mathf.Max(bodySplitAmount.y-0.01f*RootScript.timescale,0);
								if(bodySplitAmount.y<=0){
									prepareForSwoop=false;
									ChangeMove(0);
								}

							}
						}

					}

				}
			}

			float prevStretchHorizontalAmount=stretchHorizontalAmount;
			float prevStretchVerticalAmount=stretchVerticalAmount;

			// Runs every frame after the move logic, whatever the move.
			stretchHorizontalAmount=Mathf.Clamp01(stretchHorizontalAmount+(stretchHorizontal?0.04f:-0.04f)*RootScript.timescale);
			stretchVerticalAmount=Mathf.Clamp01(stretchVerticalAmount+(stretchVertical?0.04f:-0.04f)*RootScript.timescale);
			// Each edge lerps from the body's own box (corner ±3) to the area bounds by the
			// stretch amount. For example, body x 10, split 0, area max x 30 and amount 0.5 give
			// max x = lerp(13,30,0.5) = 21.5.
			stretchBounds.max=new Vector3(Mathf.Lerp(bodyPos.x+bodySplitAmount.x+3,bossArea.areaBounds.max.x,stretchHorizontalAmount),Mathf.Lerp(bodyPos.y+bodySplitAmount.y+3,bossArea.areaBounds.max.y,stretchVerticalAmount));
			stretchBounds.min=new Vector3(Mathf.Lerp(bodyPos.x-bodySplitAmount.x-3,bossArea.areaBounds.min.x,stretchHorizontalAmount),Mathf.Lerp(bodyPos.y-bodySplitAmount.y-3,bossArea.areaBounds.min.y,stretchVerticalAmount));

			// On unbraced axes the target is pinned to the body, so the body can't drift there.
			if(!stretchHorizontal){
				targetBodyPos.x=bodyPos.x;
			}
			if(!stretchVertical){
				targetBodyPos.y=bodyPos.y;
			}
		 
		 	// Exact equality holds because Clamp01 stops at 1; each move step is damped and capped
		 	// at 0.4 per timescale unit.
		 	if(stretchHorizontal && stretchHorizontalAmount==1){
				bodyPos.x+=Mathf.Clamp(Dampen.DampAdd(targetBodyPos.x,bodyPos.x,0.3f),-0.4f*RootScript.timescale,0.4f*RootScript.timescale);
			}

			if(stretchVertical && stretchVerticalAmount==1){
				bodyPos.y+=Mathf.Clamp(Dampen.DampAdd(targetBodyPos.y,bodyPos.y,0.3f),-0.4f*RootScript.timescale,0.4f*RootScript.timescale);
			}

			// Motion is summed in normalized units: body travel over 0.4, stretch changes over
			// 0.05 and split changes over 0.2, all divided by timescale. A full 0.4 slide at
			// timescale 1 gives volume 1 and pitch 0.7.
			float totalMoveDifference=(Vector3.Distance(bodyPos,prevBodyPos)/0.4f);
			totalMoveDifference+=(Mathf.Abs(stretchHorizontalAmount-prevStretchHorizontalAmount)/0.05f);
			totalMoveDifference+=(Mathf.Abs(stretchVerticalAmount-prevStretchVerticalAmount)/0.05f);
			Vector2 sizeDifference=new Vector2(Mathf.Abs(bodySplitAmount.x-prevBodySplitAmount.x)/0.2f,Mathf.Abs(bodySplitAmount.y-prevBodySplitAmount.y)/0.2f);
			totalMoveDifference+=sizeDifference.x+sizeDifference.y;
			totalMoveDifference/=RootScript.timescale;
			servoAudio.volume=totalMoveDifference;
			servoAudio.pitch=0.3f+totalMoveDifference*0.4f;

			// A click plays each time accumulated motion passes 7.
			mechanicalClickTimer+=totalMoveDifference*RootScript.timescale;
			if(mechanicalClickTimer>7){
				SFX.Play(mechanicalClickSound, transform.position, 0.7f, 1.4f, 0.7f, 1f, false, 128);
				mechanicalClickTimer=0;
			}

			BTR.position=bodyPos+bodySplitAmount;
			BBR.position=bodyPos+new Vector2(bodySplitAmount.x,-bodySplitAmount.y);
			BBL.position=bodyPos+new Vector2(-bodySplitAmount.x,-bodySplitAmount.y);
			BTL.position=bodyPos+new Vector2(-bodySplitAmount.x,bodySplitAmount.y);

			// Each foot sits at a corner's coordinate, projected out to the matching stretchBounds
			// edge.
			FVTR.position=new Vector3(BTR.position.x,stretchBounds.max.y,0);
			FHTR.position=new Vector3(stretchBounds.max.x,BTR.position.y,0);
			
			FHBR.position=new Vector3(stretchBounds.max.x,BBR.position.y,0);
			FVBR.position=new Vector3(BBR.position.x,stretchBounds.min.y,0);
			
			FVBL.position=new Vector3(BBL.position.x,stretchBounds.min.y,0);
			FHBL.position=new Vector3(stretchBounds.min.x,BBL.position.y,0);
			
			FHTL.position=new Vector3(stretchBounds.min.x,BTL.position.y,0);
			FVTL.position=new Vector3(BTL.position.x,stretchBounds.max.y,0);
			
			// Each C piece sits 0.7 beyond its feet, and its local y scale is the bounds width or
			// height.
			CHT.position=FHTL.position+Vector3.up*0.7f;
			CHT.localScale=new Vector3(1,stretchBounds.size.x,1); 
			CHB.position=FHBL.position+Vector3.down*0.7f;
			CHB.localScale=new Vector3(1,stretchBounds.size.x,1);
			CVL.position=FVBL.position+Vector3.left*0.7f;
			CVL.localScale=new Vector3(1,stretchBounds.size.y,1);
			CVR.position=FVBR.position+Vector3.right*0.7f;
			CVR.localScale=new Vector3(1,stretchBounds.size.y,1);

			eye.position=bodyPos;
			// The iris leans toward the player by 5% of the distance, capped at 0.55 and damped.
			iris.localPosition=Dampen.Damp(Vector2.ClampMagnitude((((Vector2) PlayerScript.instance.transform.position-(Vector2)eye.position)*0.05f),0.55f), (Vector2)iris.localPosition, 0.3f);
		
			dangerZones[0].center=eye.transform.position;
			// Each C-piece zone runs from the piece's position along its length (localScale.y), is
			// 1 unit thick on each side and spans z from -3 to 3.
			dangerZones[1].min=new Vector3(CHB.position.x,CHB.position.y-1,-3f);
			dangerZones[1].max=new Vector3(CHB.position.x+CHB.localScale.y,CHB.position.y+1,3f);
			dangerZones[2].min=new Vector3(CHT.position.x,CHT.position.y-1,-3f);
			dangerZones[2].max=new Vector3(CHT.position.x+CHT.localScale.y,CHT.position.y+1,3f);
			dangerZones[3].min=new Vector3(CVL.position.x-1,CVL.position.y,-3f);
			dangerZones[3].max=new Vector3(CVL.position.x+1,CVL.position.y+CVL.localScale.y,3f);
			dangerZones[4].min=new Vector3(CVR.position.x-1,CVR.position.y,-3f);
			dangerZones[4].max=new Vector3(CVR.position.x+1,CVR.position.y+CVR.localScale.y,3f);
		
			bool playerIsInDangerZone=false;
			// The loop stops at the first zone that contains the player.
			foreach(Bounds zone in dangerZones){
				DebugScript.DrawWireCube(zone.center,zone.extents,Color.red,0);
				if(zone.Contains(PlayerScript.instance.transform.position)){
					playerIsInDangerZone=true;
					break;
				}
			}

			if(playerIsInDangerZone){
				// The player is pushed away from the eye.
				PlayerScript.instance.hitScript.DoHit(true,true,1, (PlayerScript.instance.transform.position-eye.position).normalized, Vector3.up,transform.position);
			}

			prevBodyPos=bodyPos;

		}

	}

	/// <summary>
	/// Damage is applied after Update from every child HitScript; hits before activation (move -2)
	/// are cleared with no damage.
	/// </summary>
	void LateUpdate () {

		if(!dead){

			foreach(var hitScript in hitScripts){
				if(hitScript.hit){
					if(curMove!=-2){
						health-=hitScript.hitStrength;
						BossHealthBarScript.instance.SetHealth(health/maxHealth);
						EffectsScript.instance.WhiteFlash((Vector3)hitScript.hitPos-Vector3.forward*0.2f,hitScript.hitDirection);
						if(health>0 && health<65*weaponSpawnHealthRef){
							PlayerScript.instance.SpawnRandomWeapon(eye.transform.position+new Vector3(-2,2,0)).droppedByEnemyTimer=-300;
							CameraScript.instance.Screenshake(0.8f);
							weaponSpawnHealthRef--;
						}
						CameraScript.instance.Screenshake(0.05f);
						CameraScript.instance.ScreenshakePushback(hitScript.hitDirection*-0.35f);
						
						// On death, achievement id 13 is queued, and id 10 as well when
						// RatingScreenScript.hurtNrOfTimes is not above zero.
						if(health<=0){
							mechanicalClickTimer=0;
							BossHealthBarScript.instance.activated=false;
							deadPos=transform.position;
							RootScript.nrOfEnemiesKilled++;
							RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(13);
							if(RatingScreenScript.hurtNrOfTimes<=0){
								RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(10);
							}
							dead=true;
						}
					}
					hitScript.hit=false;
				}
			}

		}

	}

}
