/*
 * Draws editor gizmo spheres of radius m_Range at points listed in debugvals, where entries are
 * separated by ';' and each is written as x_y_z.
 */
using UnityEngine;

public class bg_FallingBugPlotter : MonoBehaviour {

	bool didDraw;
	public float m_Y = -34.42996f;
	public float m_Range = 2;
	public Color m_Color = Color.red;
	public string debugvals = "0,0,0";
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}

	private void OnDrawGizmos()
	{
		string[] lines = debugvals.Split(';');

		for (int i=0; i<lines.Length; i++) {

			Gizmos.color = m_Color;
			
			Vector3 pos = getVector3 (lines[i]) ;
			
			// Zero marks an entry that was too short or failed to parse, so that entry is skipped.
			if(pos != Vector3.zero)
			{
				Gizmos.DrawSphere(pos,m_Range);
			}
		}
	}
	
	public Vector3 getVector3(string rString)
	{
		try
		{
			string[] temp = rString.Split('_');                        
			if(temp.Length < 3)
				return Vector3.zero;
			float x = float.Parse(temp[0]);
			float y = float.Parse(temp[1]);
			float z = float.Parse(temp[2]);

			// The parsed y must still be a valid float, but it is replaced by m_Y, so every sphere
			// lies on one plane.
			return new Vector3(x,m_Y,z);
		}
		
		catch(System.FormatException)
		{
		}
		return Vector3.zero;
	}
}
