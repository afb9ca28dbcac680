/// <summary>
/// Keeps the player's Save; Game creates it at boot and loads save.dat from the data folder.
/// </summary>
public class SaveManager : EllaRiaManager<Save>
{
    public static void Save()
    {
        SaveLocal();
    }
}
