/*
 * Base for per-component sync scripts; the default serialize hook does nothing.
 */
using UnityEngine;

public class wg_PhotonSync : MonoBehaviour
{

	public virtual void PhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{

	}
}
