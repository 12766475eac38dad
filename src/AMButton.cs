/*
 * A WPF button that also carries a file path string.
 */
using System.Windows;
using System.Windows.Controls;
namespace PCAudioMixer
{
    public class AMButton: Button
    {
        public string fileFullName { get; set; }
    }
}
