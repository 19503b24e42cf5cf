/*
 * Applies an area spell in one of two ways. Init runs a one-shot OverlapSphere check whose radius
 * is the skill's SkillRangeAOE. InitPermanent instead arms a trigger area that, after an
 * activation delay, reports each enemy hero who stays inside, once per hero. In both paths only
 * the local player's or a bot's caster calls GameManager.SendSkillHit, while OnImpact, which only
 * logs, runs for every hit.
 */
using UnityEngine;
using System.Collections.Generic;


public class SpellAOE : MonoBehaviour {

	Skill.SkillTypes m_eSkillType;
	Hero m_pCaster;
	bool m_forceLocalPositionsForCheck;

	/// <summary>
	/// HeroIDs already reported in permanent mode, so a hero standing in the trigger is counted
	/// once and not on every physics step.
	/// </summary>
	Dictionary<int,bool> m_kHits;
	float m_fActivationDelay;
	float m_fActiveStart;

	bool m_bPermanent = false;
	bool m_bUseTrigger = false;

	public void InitPermanent(float fActiveDelay,Skill.SkillTypes eSkill,Hero pCaster,bool useTrigger){

		m_bUseTrigger = useTrigger;
		m_bPermanent = true;
		m_kHits = new Dictionary<int, bool>();
		m_fActivationDelay = fActiveDelay;
		m_eSkillType = eSkill;
		m_pCaster = pCaster;
		m_forceLocalPositionsForCheck = false;

		// OnTriggerStay measures the activation delay from this moment.
		m_fActiveStart = Time.time;
	}

	public void Init(Skill.SkillTypes eSkill, Hero pCaster, bool forceLocalPositionsForCheck=false)
	{
		m_forceLocalPositionsForCheck = forceLocalPositionsForCheck;
		m_pCaster = pCaster;
		m_eSkillType = eSkill;
		Debug.Log ("SpellAOE " + name + " skill = " + eSkill + " caster = " + pCaster.name);
		// pCaster must not be null, since it is dereferenced both for logging and as the sphere
		// centre.
		float radius = Skill.GetSkill(eSkill).SkillRangeAOE;
		CheckHits(pCaster ,radius);
	}

	void OnTriggerStay(Collider kCollider)
	{
		if (Time.time - m_fActiveStart < m_fActivationDelay) {
			return;
		}
		if (m_pCaster == null) {
			return;
		}
		// Only areas set up through InitPermanent with useTrigger true get past these checks; Init
		// leaves m_bPermanent false.
		if (!m_bUseTrigger) {
			return;
		}
		if (!m_bPermanent) {
			return;
		}

		Hero hit = kCollider.GetComponent<Hero>();

		if (hit != null && hit != m_pCaster && !hit.IsDead() && Hero.IsEnemyOf(hit,m_pCaster))
		{
			if (m_bPermanent && m_kHits.ContainsKey(hit.HeroID)) {
				return;
			}

			m_kHits.Add(hit.HeroID,true);

			Debug.Log("entered area with " + m_eSkillType + " user " + hit.name + " caster was " + m_pCaster.name);

			// Every client logs the hit and calls OnImpact, but only the caster's own client or a
			// bot's client sends it.
			if (GameManager.Instance.ThePlayer == m_pCaster || m_pCaster.IsBot)
			{
				UIDebug.Log("sending i have hitted " + hit.name);
				GameManager.Instance.SendSkillHit(m_eSkillType,hit,m_pCaster);
			}
			OnImpact();
		}
	}

	/// <summary>
	/// Keeps no record of hits, so each call reports every enemy in the sphere again.
	/// </summary>
	void CheckHits(Hero pCaster, float fRadius)
	{
		Vector3 targetPosition = pCaster.transform.position;
		// Skillshot spells centre the sphere on the area itself, placed at the caster's aimed point.
		// forceLocalPositionsForCheck keeps it on the caster.
		if (!m_forceLocalPositionsForCheck && GameManager.Instance.GetSkill(m_eSkillType).SkillshotType != Skill.SkillShotTypes.None) {
			// Example: when the skill's SkillshotType is not None and the flag is false, the
			// sphere is centred on this object rather than on the caster.
			targetPosition = transform.position;
		}
	

		Collider[] aColliders = Physics.OverlapSphere(targetPosition, fRadius);

		for ( int i=0; i < aColliders.Length; ++i)
		{
			Hero hit = aColliders[i].GetComponent<Hero>();

			if (hit != null && hit != pCaster && !hit.IsDead() && Hero.IsEnemyOf(hit,m_pCaster))
			{
				Debug.Log("hitted with " + m_eSkillType + " user " + hit.name + " caster was " + pCaster.name);

				if (GameManager.Instance.ThePlayer == pCaster || pCaster.IsBot)
				{
					UIDebug.Log("sending i have hitted " + hit.name);
					GameManager.Instance.SendSkillHit(m_eSkillType,hit,pCaster);
				}

				OnImpact();
			}
		}
	}


	void OnImpact()
	{
		UIDebug.Log (name + " OnImpact");
	}

}
