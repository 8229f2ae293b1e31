/*
 * Declares a class with only an empty constructor and no state.
 */
namespace MoviePoster
{
    class InfoGetter
    {
        public InfoGetter() 
        {
            
        
        }
    }
}
