/*
 * Part of the Photon stand-in: PUN's menu script, reduced to the name of the menu level the game
 * goes back to. Loading it ends the host program.
 */
public static class WorkerMenu
{
    public const string SceneNameMenu = "WorkerMenu";
}
