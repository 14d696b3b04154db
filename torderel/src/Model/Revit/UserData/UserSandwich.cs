namespace torderel.Model.Revit.UserData
{
    /// <summary>
    /// Sendvič skladby v xml
    /// </summary>
    public class UserSandwich
    {
    }
}
