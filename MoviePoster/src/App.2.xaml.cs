using System.Windows;

namespace MoviePoster
{
    public partial class App : Application
    {
    }
}
