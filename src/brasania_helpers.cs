/*
 * Maps positions and sizes laid out for a 512 by 384 reference screen onto the real screen while
 * keeping the aspect ratio. The private scale takes one uniform factor from the limiting side plus
 * a centering offset on the other axis, and each public SCALE overload routes its argument through
 * it.
 */
using UnityEngine;

public class BRASANIA_HELPERS {

 	public static float WIDTH = 512;
 	public static float HEIGHT = 384;

	public static void SCALE (GUITexture _texture){
		scale(_texture, new Rect(), null);		
	}

	public static Rect SCALE (Rect _rect){
		return scale(null, _rect, null);		
	}

	/// <summary>
	/// Scales a single length via the height, without the centering offset.
	/// </summary>
	public static float SCALE (float _float){
		return scale(null, new Rect(0,0,0,_float), null).height;		
	}

	public static void SCALE (GUIText _guitext){
		scale(null, new Rect(), _guitext);		
	}

 	 private static Rect scale(GUITexture _texture, Rect _rect, GUIText _guitxt)
    {
        float w = Screen.width;
        float h = Screen.height;
 
        float ratio = w / h;
 
        float scale = 1f;
        Vector2 offset = Vector2.zero;
        // Example: on 1024 by 600 the ratio 1.71 exceeds 1.33, so scale is 600/384 = 1.5625 and
        // offset.x is (1024 - 800) / 2 = 112; Rect(10,10,100,50) becomes (127.6, 15.6, 156.3,
        // 78.1).
        if (ratio < WIDTH/HEIGHT)
        {
            scale = Screen.width / WIDTH;
            offset.y += (Screen.height - HEIGHT * scale) * 0.5f;
        }
        else
        {
            scale = Screen.height / HEIGHT;
            offset.x += (Screen.width - WIDTH * scale) * 0.5f;
        }

	    // The texture inset is scaled without the centering offset, while GUIText offsets and
	    // returned Rects get it.
	    if(_texture){
		    float width = _texture.pixelInset.width*scale;
		    float height = _texture.pixelInset.height*scale;
		    float x = _texture.pixelInset.x*scale;
		    float y = _texture.pixelInset.y*scale;
	        _texture.pixelInset = new Rect(x, y, width, height);
	    }

		if(_guitxt){
			
			float x = _guitxt.pixelOffset.x*scale;
			float y = _guitxt.pixelOffset.y*scale;

			_guitxt.fontSize = (int)(_guitxt.fontSize*scale);
			_guitxt.pixelOffset = new Vector2(x + offset.x,y + offset.y);
		}
    
		return new Rect(_rect.x*scale + offset.x,
	        _rect.y*scale + offset.y,
	        _rect.width*scale,
       	    _rect.height*scale);

		
    }

}
