/*
 * Declares a class with only an empty constructor and no state.
 */
namespace RssReader
{
    class textfileReader
    {
        public textfileReader()
        {

        }
    }
}
