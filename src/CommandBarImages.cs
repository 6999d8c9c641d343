/*
 * Loads one embedded strip image once and cuts it into square tiles, which the static properties
 * hand out by position. The static constructor fills the shared array before any property is read.
 * Every property returns the same Image object on each call, so callers share the tiles.
 */
using System.Drawing;
using System.IO;

internal sealed class CommandBarImages
{
	/// <summary>
	/// Tiles in left-to-right order across the strip; each ImageN property returns element N-1.
	/// </summary>
	private static Image[] instances;

	/// <summary>
	/// Private, so the class has no instances and is used only through its static members.
	/// </summary>
	private CommandBarImages()
	{
	}

    static CommandBarImages()
    {
        instances = null;

        // If the resource is missing, the stream is null and the Bitmap constructor throws, so
        // every later use of the class fails with a TypeInitializationException.
        Stream stream = typeof(CommandBarImages).Assembly.GetManifestResourceStream("Reflector.Resources.CommandBar.tif");
        Bitmap bitmap = new Bitmap(stream);

        // Tiles are squares as wide as the strip is high, and integer division drops any leftover
        // columns. Example: a strip 150 pixels wide and 16 high gives 9 tiles, and the last 6
        // pixel columns are unused.
        int count = bitmap.Width / bitmap.Height;
        instances = new Image[count];

        Rectangle rectangle = new Rectangle(0, 0, bitmap.Height, bitmap.Height);
        for (int i = 0; i < count; i++)
        {
            // Clone copies the current square into its own bitmap with the strip's pixel format,
            // then the rectangle steps right by one tile width (X = 0, 16, 32, … for a 16-pixel
            // strip).
            instances[i] = bitmap.Clone(rectangle, bitmap.PixelFormat);
            rectangle.X += bitmap.Height;
        }

        // The stream is closed only after every tile has been cloned from the bitmap.
        stream.Close();
    }

    /// <summary>
    /// Each property indexes the array directly, so a number past the tiles the strip holds throws
    /// IndexOutOfRangeException when read.
    /// </summary>
    public static Image Image1
    {
        get
        {
            return instances[0];
        }
    }
    public static Image Image2
    {
        get
        {
            return instances[1];
        }
    }
    public static Image Image3
    {
        get
        {
            return instances[2];
        }
    }
    public static Image Image4
    {
        get
        {
            return instances[3];
        }
    }
    public static Image Image5
    {
        get
        {
            return instances[4];
        }
    }
    public static Image Image6
    {
        get
        {
            return instances[5];
        }
    }
    public static Image Image7
    {
        get
        {
            return instances[6];
        }
    }
    public static Image Image8
    {
        get
        {
            return instances[7];
        }
    }
    public static Image Image9
    {
        get
        {
            return instances[8];
        }
    }
    public static Image Image10
    {
        get
        {
            return instances[9];
        }
    }
    public static Image Image11
    {
        get
        {
            return instances[10];
        }
    }
    public static Image Image12
    {
        get
        {
            return instances[11];
        }
    }
    public static Image Image13
    {
        get
        {
            return instances[12];
        }
    }
    public static Image Image14
    {
        get
        {
            return instances[13];
        }
    }
    public static Image Image15
    {
        get
        {
            return instances[14];
        }
    }
    public static Image Image16
    {
        get
        {
            return instances[15];
        }
    }
    public static Image Image17
    {
        get
        {
            return instances[16];
        }
    }
    public static Image Image18
    {
        get
        {
            return instances[17];
        }
    }
    public static Image Image19
    {
        get
        {
            return instances[18];
        }
    }
    public static Image Image20
    {
        get
        {
            return instances[19];
        }
    }
    public static Image Image21
    {
        get
        {
            return instances[20];
        }
    }
    public static Image Image22
    {
        get
        {
            return instances[21];
        }
    }
    public static Image Image23
    {
        get
        {
            return instances[22];
        }
    }
    public static Image Image24
    {
        get
        {
            return instances[23];
        }
    }
    public static Image Image25
    {
        get
        {
            return instances[24];
        }
    }
    public static Image Image26
    {
        get
        {
            return instances[25];
        }
    }
    public static Image Image27
    {
        get
        {
            return instances[26];
        }
    }
    public static Image Image28
    {
        get
        {
            return instances[27];
        }
    }
    public static Image Image29
    {
        get
        {
            return instances[28];
        }
    }
    public static Image Image30
    {
        get
        {
            return instances[29];
        }
    }
    public static Image Image31
    {
        get
        {
            return instances[30];
        }
    }
    public static Image Image32
    {
        get
        {
            return instances[31];
        }
    }
    public static Image Image33
    {
        get
        {
            return instances[32];
        }
    }
    public static Image Image34
    {
        get
        {
            return instances[33];
        }
    }
    public static Image Image35
    {
        get
        {
            return instances[34];
        }
    }
    public static Image Image36
    {
        get
        {
            return instances[35];
        }
    }
    public static Image Image37
    {
        get
        {
            return instances[36];
        }
    }
}
