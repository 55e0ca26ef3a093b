/*
 * Holds a static, mutable list of five scene name strings.
 */
using System.Collections.Generic;


public class SceneList {
   public static List< string > List = new List<string>() { 
        "sceneShirts",
        "sceneTrophy",
        "scenePass",
        "sceneJoy",
        "sceneShoot"
    };
}
