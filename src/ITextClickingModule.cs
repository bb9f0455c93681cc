/*
 * Gives the robot a clickable object and its position through out parameters, plus a wisp target.
 */
using QuateVia.ValtaNix;
using UnityEngine;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;

public interface ITextClickingModule
{

	bool GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos);

	WispTarget GetWispTarget();
}
