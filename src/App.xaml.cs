using System.Windows;
namespace PCAudioMixer
{
    public partial class App : Application
    {
    }
}
