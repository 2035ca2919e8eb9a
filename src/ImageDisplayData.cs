/*
 * Holds an image display object together with a scale, as public fields.
 */
using TK421;

public class ImageDisplayData{
    public ImageDisplayObject img;
    public float scale;
    public ImageDisplayData(ImageDisplayObject img, float scale){
		this.img = img;
        this.scale = scale;
	}
}
