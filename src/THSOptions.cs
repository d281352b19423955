/*
 * Sets the global shader LOD limit to 1000 or 1001 by noShadowsMode, in edit mode too, writing
 * only on change.
 */
using UnityEngine;

[ExecuteInEditMode]
public class THSOptions : MonoBehaviour {

	public bool noShadowsMode = false;

	void Update () {

		if (noShadowsMode)
		{
			if (Shader.globalMaximumLOD != 1000)
			{
				Shader.globalMaximumLOD = 1000;
			}
		}
		else
		{
			if (Shader.globalMaximumLOD != 1001)
			{
				Shader.globalMaximumLOD = 1001;
			}
		}
	}
}
