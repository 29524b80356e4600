/*
 * Declares an internal class with no members, fields or behavior of its own.
 */
namespace ProMISe.Custom {
  internal class ActivityOverlay {
  }
}
