/*
 * Holds one shirt's data read from JSON and orders shirts by their orderid.
 */
using System;
using UnityEngine;
using SimpleJSON;

public class ShirtInfo : MonoBehaviour, IComparable<ShirtInfo> 
{

    public string shirtname;
    public string shirtid;
    public string shirtvideourl;
    public int index;
    public int orderid;
    public string assetbundle;
    public string texture;
    public string model;
    public string hexcolor;
    public DynamicLoader.ILoadable mLoadableTexture;

    /// <summary>
    /// Copies the JSON fields, mapping country to shirtname, videouri to shirtvideourl and
    /// basecolor to hexcolor. A missing key gives an empty string, or 0 for orderid, and a null
    /// node leaves every field as it was. index and mLoadableTexture are not set here.
    /// </summary>
    public void loadFromJSON(JSONNode node)
    {
        if (node == null)
        {
            return; 
        }

        shirtid = node["id"] != null ? node["id"].Value : string.Empty;
        shirtname = node["country"] != null ? node["country"].Value : string.Empty;
        shirtvideourl = node["videouri"] != null ? node["videouri"].Value : string.Empty;
        assetbundle = node["assetbundle"] != null ? node["assetbundle"].Value : string.Empty;
        texture = node["texture"] != null ? node["texture"].Value : string.Empty;
        model = node["model"] != null ? node["model"].Value : string.Empty;
        hexcolor = node["basecolor"] != null ? node["basecolor"].Value : string.Empty;
        orderid = node["orderid"] != null ? node["orderid"].AsInt : 0;
    }

    /// <summary>
    /// Sorts ascending by orderid, and equal orderids compare as 0. other must not be null, since
    /// its orderid is read directly.
    /// </summary>
    public int CompareTo(ShirtInfo other)
    {
        return orderid.CompareTo(other.orderid);
    }

}
