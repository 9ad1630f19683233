/*
 * Reports whether any assigned tracker currently has a found status: detected, tracked or extended
 * tracked. The check stops at the first match, and an empty array gives false.
 */
using UnityEngine;

public class GhostFinder : MonoBehaviour {

    public Vuforia.TrackableBehaviour[] GhostTrackers;

    public bool GhostActive()
    {
        foreach (Vuforia.TrackableBehaviour tracker in GhostTrackers)
        {
            Vuforia.TrackableBehaviour.Status status = tracker.CurrentStatus;
            if (status == Vuforia.TrackableBehaviour.Status.DETECTED ||
                status == Vuforia.TrackableBehaviour.Status.TRACKED ||
                status == Vuforia.TrackableBehaviour.Status.EXTENDED_TRACKED) {
                return true;
            }
        }

        return false;
    }
}
