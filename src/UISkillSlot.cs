/*
 * Drives one skill button on the HUD. It shows the skill's icon, mana cost, level lock and
 * activation state, runs a per-slot cooldown fill plus a global cooldown shared through static
 * fields, and turns a click into a cast. Setup must run first, since Update and the click handler
 * read the assigned skill. A click passes a chain of gates and picks a target: the current one,
 * the player, or the nearest enemy from CheckEnemyTarget. It then asks the player to start an
 * instant or timed cast, and on success it starts the global cooldown.
 */
using UnityEngine;

public class UISkillSlot : MonoBehaviour
{
	[SerializeField] GameObject CooldownFinishedFeedback;
	[SerializeField] UnityEngine.UI.Image Cooldown;
	[SerializeField] UnityEngine.UI.Image GlobalCooldown;
	[SerializeField] UnityEngine.UI.Image SkillIcon;
	[SerializeField] GameObject CannotCastObject;
	[SerializeField] GameObject CannotCastObjectNeedActivation;
	[SerializeField] GameObject SkillActivationFeedback;
	[SerializeField] GameObject TooFarFeedback;
    [SerializeField] GameObject CannotSeeFeedback;
	[SerializeField] GameObject CantCastOnTargetFeedback;
	[SerializeField] UnityEngine.UI.Text ManaCostText;
	[SerializeField] Transform SkillSlotBorderTypes;

    [SerializeField] UnityEngine.UI.Text KeybindText;

    [SerializeField] Animation Anim;

    [SerializeField] GameObject LockedState;
    float m_fNextCDValue;

    /// <summary>
    /// Radius, in world units, of the sphere CheckEnemyTarget searches for enemies.
    /// </summary>
    static float AUTO_TARGET_RANGE = 10;

    // Novo modelo
    static float m_fGlobalCDDuration = 5.0f;
    /// <summary>
    /// Static, so every slot shares one global cooldown. A value at or below zero means no global
    /// cooldown is running.
    /// </summary>
    static float m_fGlobalCDTimer = -1;
    /// <summary>
    /// Frame in which the global timer was last reduced, so it drops once per frame however many
    /// slots update.
    /// </summary>
    static int m_iGlobalCDFrame = -1;

    /// <summary>
    /// Stays "w" until SetupKeybind sets it, and the label shows the key in upper case.
    /// </summary>
    [System.NonSerialized] public string Keybind = "w";

    public void SetupKeybind(string strKey)
    {
        Keybind = strKey;
        KeybindText.text = strKey.ToUpper();
    }

    /// <summary>
    /// Full length of the running cooldown in seconds. -1 means none, and Update only counts down
    /// while this is above zero.
    /// </summary>
    float m_fTriggeredCooldown = -1;

    Skill m_pSkill;

    bool isLockedByLevel = false;

    /// <summary>
    /// With no skill assigned this reports TOTEM instead of failing.
    /// </summary>
    public Skill.SkillTypes SkillType
    {
        get
        {
            if ( m_pSkill == null )
            {
                return Skill.SkillTypes.TOTEM;
            }
            return m_pSkill.SkillType;
        }
    }

    public Skill GetSkill()
    {
        return m_pSkill;
    }

    public void Setup( Skill pSkill )
    {
        m_pSkill = pSkill;

        LockedState.SetActive(false);
        bool shouldBeLocked = false;
        isLockedByLevel = false;
        GlobalCooldown.gameObject.SetActive(true);
        int levelBarrier = 0;
        // The unlock level comes from the slot's GameObject name. Names containing "_3", "_4" or
        // "_5" get that slot's threshold, and any other slot keeps a threshold of 0.
        if (this.name.Contains("_3"))
        {
            levelBarrier = GameManager.LEVEL_TO_UNLOCK_SKILL_3;
        }
        else if (this.name.Contains("_4"))
        {
            levelBarrier = GameManager.LEVEL_TO_UNLOCK_SKILL_4;
        }
        else if (this.name.Contains("_5"))
        {
            levelBarrier = GameManager.LEVEL_TO_UNLOCK_SKILL_5;
        }
        // Compared with the level saved for the player's current hero class.
        // GameManager.UNLOCK_ALL overrides the result below.
        if (GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level < levelBarrier)
        {
            shouldBeLocked = true;
        }
        

        if (GameManager.UNLOCK_ALL)
        {
            shouldBeLocked = false;
        }

        if (shouldBeLocked)
        {
            isLockedByLevel = true;
            LockedState.SetActive(true);
            // A locked slot hides its global cooldown overlay, and isLockedByLevel makes clicks
            // and activation return early.
            GlobalCooldown.gameObject.SetActive(false);
        }


        ManaCostText.text = "" + m_pSkill.SkillManaCost;

        // Free skills show no cost instead of "0".
        if (m_pSkill.SkillManaCost <= 0)
        {
            ManaCostText.text = "";
        }

        // The per-slot cooldown overlay is shown only for skills that have a cooldown.
        Cooldown.gameObject.SetActive(m_pSkill.HasCooldown);

        CannotCastObject.SetActive(false);
        TooFarFeedback.SetActive(false);
        CannotSeeFeedback.SetActive(false);
        CantCastOnTargetFeedback.SetActive(false);
        GlobalCooldown.fillAmount = 0;
        Cooldown.fillAmount = 0;

        SkillActivationFeedback.SetActive(false);
        CannotCastObjectNeedActivation.SetActive(m_pSkill.NeedActivation);
        SkillIcon.sprite = m_pSkill.SkillIcon;

       

		GameUtils.ActivateChild( SkillSlotBorderTypes, m_pSkill.SkillSlotBorderType.ToString() );

        CooldownFinishedFeedback.SetActive(false);

    }

    /// <summary>
    /// Remaining seconds of the per-slot cooldown. Update keeps reducing it while it is zero or
    /// more, so it ends just below zero, and that stops the countdown.
    /// </summary>
    float m_fCurrentCooldown = 0;

    /// <summary>
    /// Empties the fill and sets the remaining time to 0 with no trigger length. Update then stops
    /// animating, and this slot's own cooldown no longer counts in IsInCooldown.
    /// </summary>
    public void ResetCooldown()
    {
        CooldownFinishedFeedback.SetActive(false);

        Cooldown.fillAmount = 0;
        m_fTriggeredCooldown = -1;
        m_fCurrentCooldown = 0;
    }

    bool feedbackShown = false;
    public void TriggerCooldown( float fCooldownTime )
    {
        CooldownFinishedFeedback.SetActive(false);
        feedbackShown = false;
        // Adds one second plus the round-trip padding. An 8 s cooldown with an RTT of 50 runs 8 +
        // 0.2 + 1 = 9.2 s.
        m_fTriggeredCooldown = fCooldownTime + GetRttAdjust() + 1;
        m_fCurrentCooldown = m_fTriggeredCooldown;
        Cooldown.fillAmount = 1;
    }

    static float GetRttAdjust()
    {
        // RTT divided by 1000 and multiplied by 4: 100 gives 0.4 seconds of padding.
        return (GameManager.Instance.GetRTT() / 1000.0f) * 4.0f;
    }

    public static void TriggerGlobalCD()
    {
        float time = GameManager.GLOBAL_COOLDOWN + GetRttAdjust();
        // Duration and timer are set together, so the fill in Update starts at 1. With
        // GLOBAL_COOLDOWN at 1 and an RTT of 50, both become 1.2 s.
        m_fGlobalCDDuration = time;
        m_fGlobalCDTimer = time;
    }

    public static bool IsInGlobalCD()
    {
        return (m_fGlobalCDTimer > 0);
    }

    /// <summary>
    /// Gates run in order: skill assigned, not locked by level, inputs enabled, enough mana, then
    /// the player's CanCastClick with the skill's CastableInCC flag.
    /// </summary>
    bool CanCastSkillSlot()
    {
        if (m_pSkill == null)
        {
            return false;
        }

        if(isLockedByLevel)
        {
            return false;
        }

        if (!GameManager.InputsEnabled)
        {
            return false;
        }


        if (GameManager.Instance.ThePlayer.Mp < m_pSkill.SkillManaCost)
        {
            return false;
        }

        if (m_pSkill.CastableInCC)
        {
            return GameManager.Instance.ThePlayer.CanCastClick(true);
        }else
        {
            return GameManager.Instance.ThePlayer.CanCastClick(false);
        }
    }



    void Update()
    {
        if (m_pSkill == null)
        {
            return;
        }

        // Recomputed every frame, and OnSkillSlotClick refuses clicks while this overlay is
        // active.
        CannotCastObject.SetActive(!CanCastSkillSlot());

        // Novo cd model
        if (m_fGlobalCDDuration > 0)
        {
            // The timer is shared by all slots, so only the first slot each frame counts it down.
            if (m_fGlobalCDTimer > 0 && m_iGlobalCDFrame != Time.frameCount)
            {
                m_iGlobalCDFrame = Time.frameCount;
                m_fGlobalCDTimer -= Time.deltaTime;
            }

            // Timer over duration gives the fill: 0.6 s left of 1.2 s shows half. HideGlobalCd
            // sets the timer to 0, which empties it.
            GlobalCooldown.fillAmount = m_fGlobalCDTimer / m_fGlobalCDDuration;
        }

        // Cooldown controller
        if (m_fCurrentCooldown >= 0)
        {
            if (m_fTriggeredCooldown > 0)
            {
                float prevCd = m_fCurrentCooldown;
                m_fCurrentCooldown -= Time.deltaTime;
                Cooldown.fillAmount = m_fCurrentCooldown / m_fTriggeredCooldown;

                if (!feedbackShown)
                {
                    // Fires only on the frame the countdown crosses zero. Turning the object off
                    // and then on replays the feedback even if it was still active.
                    if (prevCd > 0 && m_fCurrentCooldown <= 0)
                    {
                        feedbackShown = true;
                        CooldownFinishedFeedback.SetActive(false);
                        CooldownFinishedFeedback.SetActive(true);
                    }
                }
            }
        }


    }

    public static void HideGlobalCd()
    {
        // Only the timer is cleared. Every slot's global overlay empties on its next Update, and
        // the duration is kept.
        m_fGlobalCDTimer = 0;
    }

    /// <summary>
    /// The slot counts as cooling down while the global overlay still shows or the shared timer
    /// runs. For skills with a cooldown, it also counts while its own fill is above zero.
    /// </summary>
    public bool IsInCooldown()
    {
        if (GlobalCooldown.fillAmount > 0)
        {
            return true;
        }

        if( m_fGlobalCDTimer > 0 )
        {
            return true;
        }

        if ( !m_pSkill.HasCooldown )
        {
            return false;
        }

        return (Cooldown.fillAmount > 0);
    }

    /// <summary>
    /// Tracks whether SkillActivate has armed the slot. The guards stop repeated activation or
    /// expiry from replaying the feedback.
    /// </summary>
    bool activated = false;

    public void SkillActivate()
    {
        if (isLockedByLevel)
        {
            return;
        }

        if ( !m_pSkill.NeedActivation )
        {
            return;
        }

        if (activated)
        {
            return;
        }

        activated = true;
        CannotCastObjectNeedActivation.SetActive(false);
        SkillActivationFeedback.SetActive(false);
        SkillActivationFeedback.SetActive(true);
        GameAudioManager.Instance.PlaySound("unflap");
    }

    public void SkillActivateExpired()
    {
        if (!m_pSkill.NeedActivation)
        {
            return;
        }


        if (!activated)
        {
            return;
        }

        activated = false;
        CannotCastObjectNeedActivation.SetActive(true);
        SkillActivationFeedback.SetActive(false);
    }

    /// <summary>
    /// Shared by all slots, and a successful cast sets it.
    /// </summary>
    public static bool WaitingForServer = false;   
    public void OnSkillSlotClick()
    {
        // Gates run in order and each stops the click: level lock, cannot-cast overlay, missing
        // activation, cooldown, skillshot state, then an open cast bar.
        if (isLockedByLevel)
        {
            return;
        }


        if( CannotCastObject.activeSelf )
        {
            return;
        }

        if ( m_pSkill.NeedActivation && CannotCastObjectNeedActivation.activeSelf)
        {
            UIDebug.Log("the skill needs activation");
            return;
        }


        if( IsInCooldown() )
        {
            Debug.Log("is in cd");
            return;
        }

        // A skillshot skill with no placed skillshot hands this slot to
        // GameManager.WaitForSkillshot instead of casting. Any other skill is blocked while
        // skillshot input is awaited.
        if (!GameManager.SkillshotReady && m_pSkill.SkillshotType != Skill.SkillShotTypes.None)
        {
            Debug.Log("place skillshot now!");
            GameManager.Instance.WaitForSkillshot(this);
            return;
        }

        if (!GameManager.SkillshotReady && GameManager.WaitForSkillshotInput)
        {
            Debug.Log("waiting for skillshot!");
            return;
        }


        if (GameManager.Instance.ThePlayer.IsCastBarActive())
        {
            Debug.Log("cast bar active");
            return;
        }

        Debug.Log("skill slot click");

        bool successCasting = false;
        // AOE skills cast on self with no target and skip all the targeting below.
        bool castOnSelf = m_pSkill.IsAOE;
        Hero targetToCast = null;

        if (!castOnSelf)
        {
            // Keeps a friendly target if the skill can hit friends. Otherwise it uses the player
            // for self-cast skills, or auto-picks an enemy when the skill allows that; failing all
            // three, the current target stays.
            targetToCast = GameManager.Instance.ThePlayer.GetTarget();

            if (m_pSkill.CastOnFriendlyTargets && targetToCast != null && targetToCast.PlayerType == Hero.PlayerTypes.FriendlyPlayer)
            {
                UIDebug.Log("using target friendly player");
            }
            else if (m_pSkill.CastOnSelf)
            {
                targetToCast = GameManager.Instance.ThePlayer;
            }
            else if (m_pSkill.AutoTargetEnemyTargets)
            {

				CheckEnemyTarget();
                targetToCast = GameManager.Instance.ThePlayer.GetTarget();
            }

            // Checks apply only to another hero. A null target or the player goes straight to the
            // cast call.
            if (targetToCast != null && targetToCast != GameManager.Instance.ThePlayer)
            {
				bool canSeeTarget = true;

				if (!m_pSkill.CastableWithNoVisibilty)
				{
					canSeeTarget = Hero.CanSeeTarget(GameManager.Instance.ThePlayer, targetToCast);
				}

				float distBetweenHeroes = Vector3.Distance(GameManager.Instance.ThePlayer.transform.position, targetToCast.transform.position);
				bool visibilityFeedbackToggled = !canSeeTarget;
				bool distFeedbackToggled = false;

				bool sendCommand = true;
				// Friendly targets are rejected for skills that cannot hit friends. The range and
				// sight failures below also block the command, whatever was decided here.
				if (targetToCast.PlayerType == Hero.PlayerTypes.FriendlyPlayer && m_pSkill.CastOnFriendlyTargets)
				{
					sendCommand = true;
				}
				else if (targetToCast.PlayerType == Hero.PlayerTypes.FriendlyPlayer && !m_pSkill.CastOnFriendlyTargets)
				{
					sendCommand = false;
				}

				if (distBetweenHeroes > m_pSkill.SkillRange)
				{
					sendCommand = false;
					distFeedbackToggled = true;
					
				}


				if( visibilityFeedbackToggled )
				{
					sendCommand = false;
				}


                if ( !sendCommand )
                {
                    UIDebug.Log("target is too far away! ");
                    GameAudioManager.Instance.PlaySoundRangeMinMax("fizzle_", 1, 2);
					// Range and sight failures show their feedback and stop, with range taking
					// priority. The fizzle sound plays for any rejection.
					if( distFeedbackToggled || visibilityFeedbackToggled )
					{
						if( distFeedbackToggled )
						{
							CannotSeeFeedback.SetActive(false);
							TooFarFeedback.SetActive(false);
							TooFarFeedback.SetActive(true);
						}else
						{
							TooFarFeedback.SetActive(false);
							CannotSeeFeedback.SetActive(false);
							CannotSeeFeedback.SetActive(true);
						}

						return;
					}


                    // Only the friendly-target rejection reaches here. The target is cleared, the
                    // nearest enemy is picked instead, and the cast goes on with it unless none is
                    // found.
                    GameManager.Instance.ThePlayer.SetTarget( null );
                    CheckEnemyTarget();
                    targetToCast = GameManager.Instance.ThePlayer.GetTarget();

                    if( targetToCast == null || targetToCast.PlayerType == Hero.PlayerTypes.FriendlyPlayer )
                    {
						CantCastOnTargetFeedback.SetActive(false);
						CantCastOnTargetFeedback.SetActive(true);
                        return;
                    }

                }

            }
        }

        // Instant casts receive the AOE flag as castOnSelf. Timed casts go through
        // PlayerStartCastClick with only the skill type and target.
        if (m_pSkill.SkillCastType == Skill.SkillCastTypes.Instant || m_pSkill.SkillCastType == Skill.SkillCastTypes.InstantRequireEndCast)
        {
            successCasting = GameManager.Instance.ThePlayer.PlayerStartCastClick_Instant(m_pSkill.SkillType, targetToCast, castOnSelf);
        }
        else
        {
            successCasting = GameManager.Instance.ThePlayer.PlayerStartCastClick(m_pSkill.SkillType, targetToCast);
        }


        if (m_pSkill.HasCooldown)
        {
            // no cd cuz server will take care
            if (successCasting)
            {
                // Clearing the trigger length stops Update from counting down any local cooldown
                // on this slot.
                m_fTriggeredCooldown = -1;
            }
        }

        if (successCasting)
        {
            if (!m_pSkill.CastOnSelf && !m_pSkill.IsAOE)
            {
                // Targeted skills set GameManager.WaitForMouseDown, except instant skills that can
                // hit friends.
                if (!m_pSkill.CastOnFriendlyTargets || (m_pSkill.SkillCastType != Skill.SkillCastTypes.Instant && m_pSkill.SkillCastType != Skill.SkillCastTypes.InstantRequireEndCast))
                {
                    GameManager.WaitForMouseDown = true;
                }


            }


            TriggerGlobalCD();
            WaitingForServer = true;

            Anim.Rewind();
            Anim.Play();
        }
        if (successCasting)
        {
            // After a cast, skills that need activation show the needs-activation overlay again.
            if (m_pSkill.NeedActivation)
            {
                CannotCastObjectNeedActivation.SetActive(true);
                SkillActivationFeedback.SetActive(false);
            }
        }
    }

    void CheckFriendlyTarget()
    {

    }

    /// <summary>
    /// Keeps the current target if it is another hero the skill may hit. Otherwise, or when that
    /// target is dead, it searches nearby.
    /// </summary>
    void CheckEnemyTarget()
    {
        Hero enemyTargetToCheck = GameManager.Instance.ThePlayer.GetTarget();


        if (enemyTargetToCheck == GameManager.Instance.ThePlayer)
        {
            enemyTargetToCheck = null;
        }

        if (enemyTargetToCheck != null && enemyTargetToCheck.PlayerType == Hero.PlayerTypes.FriendlyPlayer && !m_pSkill.CastOnFriendlyTargets)
        {
            Debug.LogWarning("CheckEnemyTarget   trick 1");
            enemyTargetToCheck = null;
        }


        // Records whether a usable target existed before the search, because the result is written
        // back only when none did.
        bool previousTargetHadTarget = (enemyTargetToCheck != null);

        if (enemyTargetToCheck == null || enemyTargetToCheck.IsDead())
        {
            // Collects living, non-friendly heroes other than the player within AUTO_TARGET_RANGE
            // of the player.
            Collider[] pCollidersInRange = Physics.OverlapSphere(GameManager.Instance.ThePlayer.transform.position, AUTO_TARGET_RANGE);
            System.Collections.Generic.List<Hero> pHeroesToTarget = new System.Collections.Generic.List<Hero>();



            for (int i = 0; i < pCollidersInRange.Length; ++i)
            {
                Hero pHero = pCollidersInRange[i].GetComponent<Hero>();
				if (pHero != null && pHero != GameManager.Instance.ThePlayer && !pHero.IsDead() && pHero.PlayerType != Hero.PlayerTypes.FriendlyPlayer)
                {
                    pHeroesToTarget.Add(pHero);
                }
            }

            Hero nearestHero = null;
            if (pHeroesToTarget.Count > 0)
            {
                nearestHero = pHeroesToTarget[0];
            }

            // Strict less-than keeps the earliest of equally distant heroes. With no candidates,
            // nearestHero stays null.
            for (int i = 0; i < pHeroesToTarget.Count; ++i)
            {
                Hero pCurrentHeroToTarget = pHeroesToTarget[i];
                if (Vector3.Distance(pCurrentHeroToTarget.transform.position, GameManager.Instance.ThePlayer.transform.position) < Vector3.Distance(nearestHero.transform.position, GameManager.Instance.ThePlayer.transform.position))
                {
                    nearestHero = pCurrentHeroToTarget;
                }
            }

            if (nearestHero != null)
            {
                UIDebug.Log("auto targeting " + nearestHero.name);
                enemyTargetToCheck = nearestHero;
            }


        }

        // An invisible pick is not applied. The player's target and HUD change only when no usable
        // target existed at the start.
        if (!previousTargetHadTarget && enemyTargetToCheck != null && !enemyTargetToCheck.IsInvisible())
        {
            GameManager.Instance.ThePlayer.SetTarget(enemyTargetToCheck);
            GameManager.Instance.GameHUD.ShowTarget(enemyTargetToCheck);
        }
        
    }


}
