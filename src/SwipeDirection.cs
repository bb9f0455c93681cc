/*
 * Swipe classes: the four axis directions, plus DIAGONAL as 0.
 */
using UnityEngine;

public enum SwipeDirection
{
	DIAGONAL,
	UP,
	DOWN,
	LEFT,
	RIGHT
};
