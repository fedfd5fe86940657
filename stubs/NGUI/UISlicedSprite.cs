// Stands in for NGUI's UISlicedSprite: a nine-sliced UISprite.
public class UISlicedSprite : UISprite
{
}
