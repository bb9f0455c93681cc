/*
 * Steers one fish of a FishSchool2 found in a parent, whose speeds, scale range and roaming box it
 * reads. Each Update alternates between following the leader at a fixed offset and roaming to
 * random points around the school. It then eases the heading toward the target with a sine wobble,
 * moves along that heading and mirrors the sprite when the fish faces left.
 */
using UnityEngine;

public class FishAI : MonoBehaviour 
{
	public Transform leader;
	
	public Transform myGraphics;
	
	private Transform myTransform;
	
	/// <summary>
	/// Per-fish factor from 0.8 to 1.2 applied to both turn and move speed, so fish of one school
	/// spread out.
	/// </summary>
	private float myRandom;
	private float sineMovement;
	
	private Vector3 rightWayAround;
	private Vector3 otherWayAround;
	
	private Vector3 targetPos;
	
	private float targetTimer;
	
	private FishSchool2 school;

	private Vector3 placeInSchool;
	
	private float followLeaderTimer = 0.0f;
	private bool followLeader = false;
	
	void Start()
	{
		school = GetComponentInParent<FishSchool2>();
		
		myTransform = transform;
	
		myRandom = Random.Range(0.8f, 1.2f);
	
		sineMovement = Random.Range(0, 100);
        
        if (Random.value < 0.5f)
        {
            followLeader = true;    
        }
		
		float _scale = Random.Range(school.scaleMin, school.scaleMax);
		
		myTransform.localScale = new Vector3(_scale, _scale, _scale);
			
		rightWayAround = myGraphics.localScale;
		otherWayAround = myGraphics.localScale;
		otherWayAround.y = -otherWayAround.y;
		
		// Offset kept while following the leader; with the default 0.004 to 0.006 scale range each
		// axis lands between 0.08 and 0.12.
		placeInSchool = new Vector3(Random.Range(school.scaleMin, school.scaleMax) * 20f, 
                                    Random.Range(school.scaleMin, school.scaleMax) * 20f, 0f);
		
		GenerateNewTargetPosition();
		
		myTransform.rotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward);
		myTransform.position = targetPos;
	}
	
	void GenerateNewTargetPosition()
	{
		targetPos = school.transform.position + 
							new Vector3(Random.Range(school.myPreferredXMin, school.myPreferredXMax), 
										Random.Range(school.myPreferredYMin, school.myPreferredYMax), 0);
		
		targetTimer = Random.Range(5.0f, 10.0f);
	}
	
	void Update()
	{
        followLeaderTimer -= Time.deltaTime;
        // Integer Random.Range excludes its maximum, so following lasts 3 or 4 seconds and roaming
        // lasts 10 to 24 seconds, starting with a fresh target.
        if (followLeaderTimer < 0.0f)
        {
            followLeader = !followLeader;
            if (followLeader)
            {
                followLeaderTimer = Random.Range(3, 5);
            }
            else
            {
                GenerateNewTargetPosition();
                followLeaderTimer = Random.Range(10, 25);
            }
        }
        
		float _turnSpeed = school.turnSpeed * myRandom * Time.deltaTime 
						* (Mathf.Sin(Time.time * 1.0f + sineMovement) * 0.2f + 1f);
		
		if (leader != null && followLeader)
		{
			targetPos = leader.position + placeInSchool;
		}
		// Points from the target to the fish, so atan2 gives the heading away from it; subtracting
		// the heading vector at the end moves the fish toward the target.
		Vector3 moveVec = myTransform.position - targetPos;
		moveVec.z = myTransform.position.z;
		
		if (leader == null || !followLeader)
		{
			targetTimer -= Time.deltaTime;
			
			if (moveVec.sqrMagnitude < 0.05f || targetTimer < 0f)
			{
				GenerateNewTargetPosition();
			}
		
		}
		
		float _targetAngle = Mathf.Atan2(moveVec.y, moveVec.x)* Mathf.Rad2Deg +  
							Mathf.Sin(Time.time * 1.8f + sineMovement) * 30.0f;
	
		
		float _currentAngle = Mathf.LerpAngle(myTransform.rotation.eulerAngles.z, _targetAngle, _turnSpeed);
	
		
		myTransform.rotation = Quaternion.AngleAxis(_currentAngle, Vector3.forward);
		
		// Headings between 90 and 270 degrees point left, so the Y-mirrored scale keeps the sprite
		// upright.
		if (_currentAngle < 90 || _currentAngle > 270)
		{	
			myGraphics.localScale = rightWayAround;
		}
		else
		{
			myGraphics.localScale = otherWayAround;
		}
		
		float _usedMoveSpeed = myRandom * school.moveSpeed * 
								(Mathf.Sin(Time.time * 1.0f + sineMovement) * 0.4f + 1f) * Time.deltaTime;
		
		myTransform.position -= new Vector3(Mathf.Cos(_currentAngle * Mathf.Deg2Rad), 
											Mathf.Sin(_currentAngle * Mathf.Deg2Rad), 0f) * 
								_usedMoveSpeed;
	}
}
