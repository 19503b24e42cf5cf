/*
 * Marker component: spell projectiles that touch it end their flight.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour {

}
