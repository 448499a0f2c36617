/*
 * Slides one or two doors apart while objects tagged Player or Enemy are in the trigger, and
 * slides them back once the area empties or closeTimer runs out. The trigger callbacks set the
 * opening flag and timestamp, and Update moves each door toward its destination or its origin.
 */
using UnityEngine;

 public class DoorTrigger : MonoBehaviour {
 public Transform door1;
 public Transform door2;
 public float closeTimer = 1;
 public Vector3 direction;
 public float distance;
 public float speed;
 public bool openOnStart;


 private bool opening;
 private int numColliding;
 private Vector3 door1Origin;
 private Vector3 door2Origin;
 private Vector3 door1Dest;
 private Vector3 door2Dest;
 private float timeOpen;
 private AudioSource doorSound;

		private void Start()
		{
			door1Origin = door1.position;
		 	door1Dest=door1Origin+direction*distance;
		 	if(door2){
				door2Origin = door2.position;
				// door2 moves the opposite way: with direction (1,0,0) and distance 2, door1 ends
				// 2 units along +x and door2 2 units along -x.
				door2Dest=door2Origin+direction*distance*-1;
			}

		 	doorSound = gameObject.audio;

		 	if(openOnStart){
		 		opening = true;
		 		timeOpen = Time.time;
			}
		}

		private void Update()
		{
			// OnTriggerStay keeps refreshing timeOpen, so this closes the door only after
			// closeTimer seconds with no tagged object inside.
			if(Time.time-timeOpen > closeTimer){
				//door closing
				opening = false;
			}
			if(!opening){
				//door closing
				door1.position = Vector3.MoveTowards(door1.position, door1Origin, speed);
				if(door2)
					door2.position = Vector3.MoveTowards(door2.position, door2Origin, speed);
			}else{
			 door1.position = Vector3.MoveTowards(door1.position, door1Dest, speed);
			 if(door2)
				door2.position = Vector3.MoveTowards(door2.position, door2Dest, speed);
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			if(other.gameObject.tag == "Player" || other.gameObject.tag == "Enemy"){
				if(!opening){
					// The count restarts and the sound plays only when the door was not already
					// opening.
					numColliding = 0;
				 	opening = true;
				 	timeOpen = Time.time;
				 	doorSound.Play();
				}
				numColliding++;
			}
		}

		private void OnTriggerExit(Collider other)
		{
			if(other.gameObject.tag== "Player" || other.gameObject.tag == "Enemy"){
				numColliding--;
				// With a player and an enemy inside, the count is 2, so only the second exit
				// closes the door.
				if(numColliding == 0){
					opening = false;
				}
			}
		}

		private void OnTriggerStay(Collider other)
		{
			if(other.gameObject.tag== "Player" || other.gameObject.tag == "Enemy"){	
				opening = true;
				timeOpen = Time.time;//Time.time has precedence
			}
		}
 }
