/*
 * Represents a collectible bonus: Setup stores its type, position index and ID and shows the
 * matching icon, and a trigger contact reports the collection to GameManager.
 */
using UnityEngine;
using System;

public class Bonus : MonoBehaviour
{
    public enum BonusTypes { SPEED, POWER, LIFE };

    [NonSerialized]
    public BonusTypes   BonusType;
    [NonSerialized]
    public int          BonusPos;
    [NonSerialized]
    public int          BonusID;

    [SerializeField]
    private Transform   Icons;

    [NonSerialized]
    public bool IsCollected;

    public void Setup(BonusTypes eType, int iBonusPos, int iBonusID)
    {
        BonusID      = iBonusID;
        BonusType    = eType;
        BonusPos     = iBonusPos;
        // Passes the enum name as the child to activate, e.g. "SPEED" for BonusTypes.SPEED.
        GameUtils.ActivateChild(Icons, BonusType.ToString());
    }

    void OnTriggerEnter(Collider kCollider)
    {
        // This is a substring match, so any collider whose name contains "TheHero" counts, e.g.
        // "TheHero(Clone)".
        if (kCollider.name.Contains("TheHero"))
            GameManager.Instance.SendBonusCollect(this);
    }
}
