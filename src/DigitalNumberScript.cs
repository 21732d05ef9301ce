/*
 * Drives a seven-segment digit made of child transforms named "1" to "7", which Start finds once
 * and then blanks by passing -1. SetNumber maps 0 to 9 to a fixed on/off pattern, and Show marks
 * each segment by the sign of its local z scale. The early execution order lets this Start find
 * the segments before default-order scripts run their own Start and call SetNumber.
 */
using UnityEngine;

[DefaultExecutionOrder(-1)]
public class DigitalNumberScript : MonoBehaviour {
	Transform p1;//top.
	Transform p2;//top right.
	Transform p3;//bottom right.
	Transform p4;//bottom.
	Transform p5;//bottom left.
	Transform p6;//top left.
	Transform p7;//middle.

	void Start(){
		p1 = transform.Find ("1");
		p2 = transform.Find ("2");
		p3 = transform.Find ("3");
		p4 = transform.Find ("4");
		p5 = transform.Find ("5");
		p6 = transform.Find ("6");
		p7 = transform.Find ("7");
		SetNumber (-1);
	}

	/// <summary>
	/// Any value outside 0 to 9, such as -1 or 10, falls to the last branch and turns all seven
	/// segments off; for example 7 turns on top, top right and bottom right and turns the rest off.
	/// The segments are only looked up in Start, so calls must come after it.
	/// </summary>
	public void SetNumber(int nr){
		if (nr == 0) {
			Show (p1, true);
			Show (p2, true);
			Show (p3, true);
			Show (p4, true);
			Show (p5, true);
			Show (p6, true);
			Show (p7, false);
		} else if (nr == 1) {
			Show (p1, false);
			Show (p2, true);
			Show (p3, true);
			Show (p4, false);
			Show (p5, false);
			Show (p6, false);
			Show (p7, false);
		} else if (nr == 2) {
			Show (p1, true);
			Show (p2, true);
			Show (p3, false);
			Show (p4, true);
			Show (p5, true);
			Show (p6, false);
			Show (p7, true);
		} else if (nr == 3) {
			Show (p1, true);
			Show (p2, true);
			Show (p3, true);
			Show (p4, true);
			Show (p5, false);
			Show (p6, false);
			Show (p7, true);
		} else if (nr == 4) {
			Show (p1, false);
			Show (p2, true);
			Show (p3, true);
			Show (p4, false);
			Show (p5, false);
			Show (p6, true);
			Show (p7, true);
		} else if (nr == 5) {
			Show (p1, true);
			Show (p2, false);
			Show (p3, true);
			Show (p4, true);
			Show (p5, false);
			Show (p6, true);
			Show (p7, true);
		} else if (nr == 6) {
			Show (p1, true);
			Show (p2, false);
			Show (p3, true);
			Show (p4, true);
			Show (p5, true);
			Show (p6, true);
			Show (p7, true);
		} else if (nr == 7) {
			Show (p1, true);
			Show (p2, true);
			Show (p3, true);
			Show (p4, false);
			Show (p5, false);
			Show (p6, false);
			Show (p7, false);
		} else if (nr == 8) {
			Show (p1, true);
			Show (p2, true);
			Show (p3, true);
			Show (p4, true);
			Show (p5, true);
			Show (p6, true);
			Show (p7, true);
		} else if (nr == 9) {
			Show (p1, true);
			Show (p2, true);
			Show (p3, true);
			Show (p4, false);
			Show (p5, false);
			Show (p6, true);
			Show (p7, true);
		} else {
			Show (p1, false);
			Show (p2, false);
			Show (p3, false);
			Show (p4, false);
			Show (p5, false);
			Show (p6, false);
			Show (p7, false);
		}
	}

	void Show(Transform t, bool doShow){
		// x and y are set back to 1 as well, so any scale the segment had is replaced and only the
		// z sign differs between on and off.
		float sign = doShow ? 1 : -1;
		t.localScale = new Vector3(1, 1, sign);
	}
}
