// Stand-in for the LgGIF animated-GIF library: reads a GIF's size; frames are neither decoded nor drawn.
namespace LgGIF
{
    public class Image
    {
        public int _width;
        public int _height;

        public bool Load(byte[] data)
        {
            if (data == null || data.Length < 10 || data[0] != 'G' || data[1] != 'I' || data[2] != 'F') return false;
            _width = data[6] | data[7] << 8;
            _height = data[8] | data[9] << 8;
            return true;
        }

        public void Animate() { }
        public void Draw(float x, float y) { }
    }
}
