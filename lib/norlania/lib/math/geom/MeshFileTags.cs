/*
 * Tag codes for mesh files; NOCOLOR and HEAD share the value 0.
 */
namespace norlania.lib.math.geom
{
  public enum MeshFileTags
  {
    HEAD = 0,
    TRG_POINTS = 1,
    TRG_FACES = 2,
    NOCOLOR = 0,
    COLOR4 = 4,
    COLOR8 = 5,
    COLOR12 = 6,
    COLOR24 = 7,
  }
}
