/*
 * Unity asset that configures one hero class: which class it applies to, its texture, model and
 * animator, two joint names, five skill slots, and display text and icons.
 */
using UnityEngine;

public class ClassData : ScriptableObject
{
	public Hero.HeroClasses Class;
	public Texture BodyTexture;
	public GameObject ClassModel;
	public RuntimeAnimatorController ClassAnimatorController;
	public string RightParticlesJointName;
	public string LeftParticlesJointName;
	public Skill.SkillTypes Skill_01;
	public Skill.SkillTypes Skill_02;
	public Skill.SkillTypes Skill_03;
	public Skill.SkillTypes Skill_04;
	public Skill.SkillTypes Skill_05;
	public string ClassName;
	public string ClassDesc;
	public Sprite ClassIcon;
	public Sprite ClassIconGrey;
	/// <summary>
	/// Defaults to white unless the asset sets another colour.
	/// </summary>
	public Color ClassDescColor = Color.white;
} //END ClassData
