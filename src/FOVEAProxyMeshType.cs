/// <summary>Proxy mesh types offered for FOVEA conversion.</summary>
public static class FOVEAProxyMeshType
{
    public const string BoundingBox = "Bounding Box";
    public const string Billboard = "Billboard";
    public const string SimplifiedMesh = "Simplified Mesh";
    /// <summary>
    /// These display strings are also the values written to properties, so renaming one changes
    /// what is sent.
    /// </summary>
    public const string SimplifiedMeshLowPoly = "Simplified Mesh (Low-poly)";
}
