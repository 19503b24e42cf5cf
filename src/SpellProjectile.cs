/*
 * Moves a spell projectile whose ProjectileType is set on the prefab and whose skill, caster,
 * target and speed come from Init. Update moves it by type and destroys it when the target is
 * missing, dead or invisible. OnTriggerEnter ends it on an Obstacle or on a valid hero, and the
 * caster's or a bot's client sends the hit first. OnImpact plays the skill's sound and effect,
 * then destroys the object; Start caps its lifetime at 10 seconds.
 */
using UnityEngine;
using System;

public class SpellProjectile : MonoBehaviour
{

	/// <summary>
	/// Unity stores serialized enums by number, so prefabs depend on these explicit values.
	/// </summary>
	public enum ProjectileTypes : int 
	{
		FollowTarget =0,
		FollowTargetAccelerate = 1,
		SkillshotDirectional = 2,
		StraightPath = 3
	}
	Skill.SkillTypes SkillType;
	float SpellSpeed = 4f;
	Hero m_pTarget;
	Hero m_pCaster;
	/// <summary>
	/// Chosen in the Inspector, not by Init; Init reads it to decide which extra state to prepare.
	/// </summary>
	[SerializeField]
	ProjectileTypes ProjectileType;

	
	public void Init( Skill.SkillTypes eSpellType , Hero pTarget , Hero pCaster , Vector3 kDir)
	{
		SkillType = eSpellType;
		if(pTarget!=null && pCaster!=null)
			UIDebug.Log (SkillType + " -- pTarget=" + pTarget.name + " pCaster=" + pCaster.name);
		m_pTarget = pTarget;
		m_pCaster = pCaster;

		// Replaces the default of 4; for FollowTargetAccelerate, Update later raises this value.
		SpellSpeed = Skill.GetSkill (eSpellType).SkillProjectileSpeed;

		if (ProjectileType == ProjectileTypes.FollowTargetAccelerate) {
			m_fAddSpeed = 1f;
			// Random waypoint within 1.5 units of the caster on x and z and up to 1.5 above it;
			// the projectile reaches it before homing in.
			m_kNextPos = new Vector3 (pCaster.transform.position.x + UnityEngine.Random.Range (-1.5f, 1.5f), pCaster.transform.position.y + UnityEngine.Random.Range (0f, 1.5f), pCaster.transform.position.z + UnityEngine.Random.Range (-1.5f, 1.5f));
			reachedDest = false;

		}

		if ( ProjectileType == ProjectileTypes.StraightPath )
		{
			// Fixed at launch from the caster's origin to the target's, so later target movement
			// is not followed; both heroes must be non-null here.
			m_kStraightDir = (pTarget.transform.position-pCaster.transform.position).normalized;
		}

		if (ProjectileType == ProjectileTypes.SkillshotDirectional) {
			// Stored as given, without normalizing; Update moves along its negation, so its length
			// scales the speed.
			m_kDirNormalized = kDir;
		}



	}



	/// <summary>
	/// Waypoint for FollowTargetAccelerate; reachedDest latches once it is reached, and m_fAddSpeed
	/// is the growing speed increment.
	/// </summary>
	Vector3 m_kNextPos;
	bool reachedDest;
	float m_fAddSpeed = 1f;





	Vector3 m_kDirNormalized;

	void OnTriggerEnter(Collider kCollider)
    {
		Obstacle pObstacle = kCollider.GetComponent<Obstacle>();
		// Obstacles end the flight before any hero test.
		if (pObstacle != null) {
			OnImpact();
			return;
		}

		Hero pHero = kCollider.GetComponent<Hero>();

		bool fast = GameManager.Instance.GetSkill (SkillType).CastOnFriendlyTargets;
		if (pHero != null && pHero != m_pCaster && !pHero.IsDead()) {

			// BOLT_OF_LIGHT may hit allies too; other skills pass through non-enemies and keep
			// flying.
			if (SkillType != Skill.SkillTypes.BOLT_OF_LIGHT && !Hero.IsEnemyOf(m_pCaster,pHero)) {
				return;
			}

			Debug.Log ("OnTriggerEnter : " + pHero.name);
			Debug.Log ("caster is : " + m_pCaster.name);

			// Only the caster's own client or a bot's client sends the hit, but every client plays
			// the impact.
			if ( m_pCaster.IsBot || GameManager.Instance.ThePlayer == m_pCaster)
			{
				UIDebug.Log("sending i have hitted " + kCollider.name);
				GameManager.Instance.SendSkillHit(SkillType,pHero,m_pCaster);
			}

			OnImpact();

			return;

		}
    }

	/// <summary>
	/// Skills not listed below are destroyed without sound or effect.
	/// </summary>
	private void OnImpact()
	{
		Debug.Log (name + "OnImpact");

		if (SkillType == Skill.SkillTypes.FIREBOLT){
			GameAudioManager.Instance.PlaySoundRangeMinMax("fire_impact_",1,3);
			EffectsManager.Instance.AddEffect("FireboltImpact" , transform.position);}
		else if (SkillType == Skill.SkillTypes.FROSTBOLT){
			GameAudioManager.Instance.PlaySoundRangeMinMax("frost_impact_",1,6);
			EffectsManager.Instance.AddEffect("FrostboltImpact" , transform.position);}
		else if (SkillType == Skill.SkillTypes.ICE_LANCE){
			GameAudioManager.Instance.PlaySound("ice_lance", false);
			EffectsManager.Instance.AddEffect("IceLanceImpact" , transform.position);}
		else if (SkillType == Skill.SkillTypes.SHADOWBOLT){
			GameAudioManager.Instance.PlaySound("shadow_impact", false);
			EffectsManager.Instance.AddEffect("ShadowboltImpact" , transform.position);}
		else if (SkillType == Skill.SkillTypes.CHAOS_BOLT){
			GameAudioManager.Instance.PlaySound("shadow_impact", false);
			EffectsManager.Instance.AddEffect("ChaosBoltImpact" , transform.position);}
		else if (SkillType == Skill.SkillTypes.MAGIC_MISSILE){
			GameAudioManager.Instance.PlaySoundRangeMinMax("arcane_impact_",1,6,0.6f);
			EffectsManager.Instance.AddEffect("MagicMissileImpact" , transform.position);
		}else if (SkillType == Skill.SkillTypes.BOLT_OF_LIGHT){
			GameAudioManager.Instance.PlaySound("holy_impact", false);
			EffectsManager.Instance.AddEffect("FlashOfLight" , transform.position);
		}

		
		GameObject.Destroy(gameObject);
        
	}

	void Start()
	{
		// Removes the projectile after 10 seconds even if nothing is hit.
		GameObject.Destroy(gameObject, 10.0f);
	}
	
	// Update is called once per frame
	void Update()
	{

		if (ProjectileType == ProjectileTypes.SkillshotDirectional) {
			transform.position += -1f * m_kDirNormalized * SpellSpeed * Time.deltaTime;
		}

	
		// Ends the projectile without any impact effect when the target is gone, dead or
		// invisible.
		if ( m_pTarget == null )
		{
			Destroy(gameObject);
			return;
		}

		if (m_pTarget.IsDead ()) {
			Destroy (gameObject);
			return;
		}

		if (m_pTarget.IsInvisible ()) {
			Destroy (gameObject);
			return;
		}
		
		if ( ProjectileType == ProjectileTypes.FollowTarget )
		{

	
			Vector3 aimPoint = m_pTarget.transform.position + Vector3.up*1;

			// MoveTowards never overshoots, so the projectile settles on the aim point one unit
			// above the target.
			transform.position = Vector3.MoveTowards(transform.position, aimPoint, SpellSpeed * Time.deltaTime);

			
			
		}
		else if (ProjectileType == ProjectileTypes.StraightPath) {

			float realSpeedToUse = SpellSpeed;


			float distanceEnemyPosToSkillHit = Vector3.Distance (transform.position, m_pTarget.transform.position);
			float speedToUse = SpellSpeed;
			// RTT is taken as milliseconds and turned into seconds for comparison with flight
			// time.
			float ping = GameManager.Instance.GetRTT() / 1000f;

			//if player (no bot)
			if ( !m_pCaster.IsBot )
			{
				// Example: distance 10 at speed 20 takes 0.5 s; with 100 ms ping the corrected
				// time is 0.4 s, so the speed would be 25, clamped to 23. This applies only when
				// the target's otherHeroRTT exceeds 200 and the flight takes longer than the ping.
				float realtimeTillHits = distanceEnemyPosToSkillHit / speedToUse;

				if (m_pTarget.otherHeroRTT > 200) {
					if (realtimeTillHits > ping) {
						float correctedFlyTime = realtimeTillHits - ping;
						//aim better
						realSpeedToUse = distanceEnemyPosToSkillHit / correctedFlyTime;
						realSpeedToUse = Mathf.Clamp (realSpeedToUse, speedToUse, speedToUse * 1.15f);
					}
				}


			}
			//if bot use bot preaiming
			else
			{

				// Bot casters slow down only above 30 ms RTT, by a factor growing linearly from 0%
				// at 20 ms to 15% at 150 ms and beyond. Example: 85 ms gives rttFraction 0.5, so
				// speed 20 becomes 18.5.
				if( GameManager.Instance.GetRTT() > 30f )
				{
					float rtt = GameManager.Instance.GetRTT();
					float rttDynamicMax = 150f ; 
					float rttDynamicMin = 20f;
					float maxSlowdown = 0.15f;
					float rttFraction = (rtt - rttDynamicMin)  / (rttDynamicMax-rttDynamicMin) ;	
					if(rtt > rttDynamicMin && rtt < rttDynamicMax)
					{
						
						realSpeedToUse = speedToUse - speedToUse * maxSlowdown * rttFraction; 
						
					}
					if(rtt>=rttDynamicMax){
						
						realSpeedToUse = speedToUse - speedToUse * maxSlowdown; 
						
					}
					
				}
			}

			// Distance is re-measured each frame, so the corrected speed changes along the path.
			transform.position += m_kStraightDir * Time.deltaTime * realSpeedToUse;
		}
		else if (ProjectileType == ProjectileTypes.FollowTargetAccelerate) {
			
			
			
			Vector3 aimPoint = m_pTarget.transform.position + Vector3.up*1;
			float dist = Vector3.Distance( m_kNextPos , transform.position );

			// Once within 0.1 of the waypoint, reachedDest stays true, so the waypoint phase never
			// resumes.
			if (dist <= 0.1f) {
				reachedDest = true;
			}

			if (!reachedDest) {
				if (transform.position != m_kNextPos) {
					// Lerp by 10·deltaTime closes that share of the gap each frame, about 1/6 at
					// 60 fps, so the projectile slows as it nears the waypoint.
					transform.position = Vector3.Lerp (transform.position, m_kNextPos, 10f * Time.deltaTime);
					return;
				}
			}

				// The increment grows by 1 per second and is added once per frame, so acceleration
				// depends on frame rate. At 60 fps the first frames add about 0.34 each, and the
				// cap of 15 also applies to skills with a faster base speed.
				m_fAddSpeed += Time.deltaTime * 1f;
				SpellSpeed += m_fAddSpeed/3f;

				if (SpellSpeed >= 15f) {
					SpellSpeed = 15f;
				}

			transform.position = Vector3.MoveTowards(transform.position, aimPoint, SpellSpeed * Time.deltaTime);
		}


	}
	/// <summary>
	/// Unit direction set once in Init, used only by StraightPath.
	/// </summary>
	Vector3 m_kStraightDir;

}
