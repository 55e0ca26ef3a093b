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

	public static bool FromJSON(JSONNode node, out PassTalent jt)
    {
        // On a false return jt may still hold a partly filled object, so callers use it only when
        // true.
        jt = null;

        if (node == null)
        {
            return false;
        }

        jt = new PassTalent();
        if (!Utils.TryGetString(node["id"], out jt.id))
        {
            return false;
        }
        
        if (!Utils.TryGetString(node["assetbundle"], out jt.assetbundle))
        {
            return false;
        }

        if (!Utils.TryGetString(node["thumb"], out jt.thumb))
        {
            return false;
        }

        if (!Utils.TryGetString(node["uri"], out jt.uri))
        {
            return false;
        }

        return true;
    }
}
