/*
 * On Awake, moves this object to the scene root at the origin with no rotation. On Start, places
 * each listed object at its stored x and y while keeping its own z.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class brasania_lockPos:MonoBehaviour
{
    public List<REPOS_GAMEOBJECT> m_reposGos;

    void Awake() {
        transform.parent = null;
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
    }

    void Start() {

        foreach (REPOS_GAMEOBJECT repos in m_reposGos) {
            repos.GO.transform.position = new Vector3(repos.Pos.x, repos.Pos.y, repos.GO.transform.position.z);
        }
    }

    void LateUpdate() {
        
    }
}

[Serializable]
public class REPOS_GAMEOBJECT {
    public GameObject GO;
    public Vector2 Pos;
}
