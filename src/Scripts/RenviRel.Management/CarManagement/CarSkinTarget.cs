/*
 * The three parts of a car a skin can target.
 */
namespace RenviRel.Management.CarManagement
{
    public enum CarSkinTarget
    {
        Body,
        Driver,
        Wheels
    }
}
