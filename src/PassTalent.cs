using SimpleJSON;
using UnityEngine;

/// <summary>
/// One gallery entry; sequenceParams and header are not filled by FromJSON.
/// </summary>
public class PassTalent
{
	public string id;
	public string assetbundle;
	public string thumb;
	public string uri;
	public string header;

	public PassSequencePage.PassSequenceParams sequenceParams;

	public static bool FromJSON(JSONNode node, out PassTalent pt)
    {
        // On a false return pt may still hold a partly filled object, so callers use it only when
        // true.
        pt = null;

        if (node == null)
        {
            return false;
        }

        pt = new PassTalent();
        if (!Utils.TryGetString(node["id"], out pt.id))
        {
            return false;
        }
        
        if (!Utils.TryGetString(node["assetbundle"], out pt.assetbundle))
        {
            return false;
        }

        if (!Utils.TryGetString(node["thumb"], out pt.thumb))
        {
            return false;
        }

        if (!Utils.TryGetString(node["uri"], out pt.uri))
        {
            return false;
        }

        return true;
    }
}
