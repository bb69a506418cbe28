namespace RhinoToFOVEA.Utility.FOVEA
{
    public enum FOVEAConvertorType
    {
        /// <summary>
        /// Only GLB_TO_RPC is requested, and the command passes it as the string "GLB_TO_RPC".
        /// </summary>
        GLB_TO_RPC,
        GLTF_TO_RPC,
        FBX_TO_RPC
    }
}
