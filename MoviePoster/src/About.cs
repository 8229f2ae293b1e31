/*
 * Declares an About class with an empty constructor and no state.
 */
namespace MoviePoster
{
    class About
    {
        public About()
        {

        }
    }
}
