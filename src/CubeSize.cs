/// <summary>
/// Three cube sizes, with Small as the default value.
/// </summary>
public enum CubeSize { Small, Medium, Large }
