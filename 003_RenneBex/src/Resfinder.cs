/*
 * Declares a class in the RenneBex namespace that has no members.
 */
namespace RenneBex
{
   class Resfinder
   {
   }
}
