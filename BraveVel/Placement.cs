/*
 * Same names as three EM_Placement members, but numbered from zero here.
 */
using System.Windows;

namespace BraveVel
{
    public enum Placement
    {
        CenterOwner,
        BottomRightScreen,
        Coord
    }

}
