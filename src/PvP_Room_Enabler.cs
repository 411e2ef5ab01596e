/*
 * Turns a room into a fight while two or more players are inside its trigger. A second entrant
 * starts PvP: post-processing on, door hinges stiffened, fences animated, respawn disabled for
 * everyone inside, and battle music. Trigger exits and the Update sweep (destroyed, inactive or
 * dead players) shrink the list. Whenever it reaches one or fewer, EndPvP loosens the doors,
 * lowers the fences, gives respawn back and restores the in-game music.
 */
using System.Collections.Generic;
using UnityEngine;

public class PvP_Room_Enabler : MonoBehaviour
{
    /// <summary>
    /// Holds the entering colliders' transforms. Player_Health is looked up first on each one's
    /// parent, then on the transform itself.
    /// </summary>
    List<Transform> players = new List<Transform>();

    GameObject postProcess;
    [SerializeField] private Transform doors;
    [SerializeField] private Transform fences;

    [SerializeField] private LayerMask layer;

    void Start()
    {
        postProcess = transform.Find("Post_Process").gameObject;
    }

    void EnablePvP()
    {
        postProcess.SetActive(true);
        JointSpring spring = new JointSpring();
        spring.spring = 200f;
        AudioManager.instance?.PlaySound("Grid", gameObject, true);
        // doors holds door sets, each holding door children; only children with a HingeJoint get
        // the spring.
        foreach(Transform doorSet in doors)
        {
            foreach(Transform door in doorSet)
            {
                HingeJoint joint;
                door.TryGetComponent<HingeJoint>(out joint);
                if (joint != null)
                {
                    joint.spring = spring;
                }
            }
        }
        
        foreach(Transform fence in fences)
        {
            fence.GetComponent<Animator>().SetBool("PvP", true);
        }

        // Everyone inside loses respawn for the fight's duration.
        foreach (Transform player in players)
        {
            Player_Health _player = player.parent.GetComponent<Player_Health>();
            if (_player == null)
            {
                _player = player.GetComponent<Player_Health>();
            }
            if (_player != null)
            {
                _player.DisableRespawn();
            }
        }
        
        AudioManager.instance?.PlaySound("Alarm", gameObject, true);
        AudioManager.instance?.StopMusic();
        AudioManager.instance?.PlayMusic("Battle");
    }

    void Update()
    {
        for (int i = 0; i < players.Count; i++)
        {
            // A destroyed transform compares equal to null, which ?. does not see: its members must
            // not be read.
            Player_Health _player = players[i] != null ? players[i].parent.GetComponent<Player_Health>() : null;
            if (_player == null && players[i] != null)
            {
                _player = players[i].GetComponent<Player_Health>();
            }
            // An entry leaves the list when it is destroyed, when its object is inactive, or when
            // its player is dead.
            if (players[i] == null || !players[i].gameObject.activeSelf || _player.IsDead())
            {
                players.RemoveAt(i);

                // EndPvP runs on any removal that leaves one or zero players, even when the count
                // was already at one.
                if (players.Count <= 1)
                {
                    EndPvP();
                }
            }
        }
    }

    void EndPvP()
    {
        postProcess.SetActive(false);

        JointSpring spring = new JointSpring();
        // Spring 10 loosens the doors again after the fight's 200.
        spring.spring = 10f;
        foreach (Transform doorSet in doors)
        {
            foreach (Transform door in doorSet)
            {
                HingeJoint joint;
                door.TryGetComponent<HingeJoint>(out joint);
                if (joint != null)
                {
                    joint.spring = spring;
                }
            }
        }

        foreach (Transform fence in fences)
        {
            fence.GetComponent<Animator>().SetBool("PvP", false);
        }

        foreach (Transform player in players)
        {
            Player_Health _player = player != null ? player.parent.GetComponent<Player_Health>() : null;
            if (_player == null && player != null)
            {
                _player = player.GetComponent<Player_Health>();
            }
            if (_player != null)
            {
                _player.EnableRespawn();
            }
        }
        AudioManager.instance?.StopMusic();
        AudioManager.instance?.PlayMusic("InGame3");
    }

    private void OnTriggerEnter(Collider other)
    {
        if ((1 << other.gameObject.layer) == layer)
        {
            // The Contains check keeps re-entries from duplicating. Every entry at two or more
            // calls EnablePvP, so a third entrant runs it again for all.
            if (!players.Contains(other.transform))
            {
                players.Add(other.transform);

                if (players.Count > 1)
                {
                    // activate PvP
                    EnablePvP();
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if ((1 << other.gameObject.layer) == layer)
        {
            // One who walks out of a fight (two or more inside) gets its respawn back, as EndPvP
            // gives it to those still inside.
            if (players.Count > 1 && players.Contains(other.transform))
            {
                Player_Health _player = other.transform.parent.GetComponent<Player_Health>();
                if (_player == null)
                {
                    _player = other.GetComponent<Player_Health>();
                }
                if (_player != null)
                {
                    _player.EnableRespawn();
                }
            }
            players.Remove(other.transform);

            // This also runs when a lone player leaves, so EndPvP plays its music change without
            // any fight having begun.
            if (players.Count <= 1)
            {
                // Activate Room
                EndPvP();
            }
        }
    }
}
