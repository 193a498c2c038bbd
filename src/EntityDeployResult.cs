/// <summary>
/// Bundles a success flag, an error message and the resulting entity.
/// </summary>
public class EntityDeployResult {
    public bool isSuccess;
    public string error;
    public Entity entity;
}
