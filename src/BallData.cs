/*
 * Holds one ball's text fields and throw settings, and builds an instance from a JSON node. The
 * seven string fields are required, power is optional, and the other tuning values keep their
 * defaults.
 */
using UnityEngine;
using SimpleJSON;

public class BallData
{
	public string id;
    public string assetbundle;
    public string thumb;
    public string header;
    public string body;
    public string unityname;
    public string soundname;

	public Vector3 forcevector = new Vector3(0f,0.5f,1f);
	public float Power = 8f;
	public float HorLimit = 40f;
	public float VerLimit = 50f;
	public float MaxScaleFactor = 2f;
	public float MaxDistance = 5.5f;

	public BallData ()
	{
	}

    public static bool FromJSON(JSONNode node, out BallData bd)
    {
        bd = null;
		if(node == null) {
			return false;
		}
		
		bd = new BallData();

		// Each required key is checked in turn. The first one TryGetString rejects returns false
		// and leaves bd as a partly filled instance, so bd is null only when node itself is null.
		if(!Utils.TryGetString(node["id"], out bd.id)) {
			return false;
		}

        if (!Utils.TryGetString(node["assetbundle"], out bd.assetbundle))
        {
            return false;
        }

        if (!Utils.TryGetString(node["thumb"], out bd.thumb))
        {
            return false;
        }

        if (!Utils.TryGetString(node["header"], out bd.header))
        {
            return false;
        }

        if (!Utils.TryGetString(node["body"], out bd.body))
        {
            return false;
        }

        if (!Utils.TryGetString(node["unityname"], out bd.unityname))
        {
            return false;
        }

        if (!Utils.TryGetString(node["soundname"], out bd.soundname))
        {
            return false;
        }

		string sBuffer;
		float fBuffer;
		// A missing or unparsable power keeps the default 8. Parsing uses the invariant culture,
		// so "9.5" reads as 9.5 whatever the device locale.
		if(Utils.TryGetString(node["power"], out sBuffer)) {
			if(float.TryParse(sBuffer, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fBuffer)) {
				bd.Power = fBuffer;
			}
		}
		
		return true;
    }
}
