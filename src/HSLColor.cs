/*
 * Holds a colour as hue in degrees from 0 to 360 and saturation, lightness and alpha from 0 to 1,
 * and converts to and from Unity Color, implicitly in both directions.
 */
using UnityEngine;

public struct HSLColor
{
 public float h;
 public float s;
 public float l;
 public float a;
 
 public HSLColor(float h, float s, float l, float a)
 {
  this.h = h;
  this.s = s;
  this.l = l;
  this.a = a;
 }
 
 public HSLColor(float h, float s, float l)
 {
  this.h = h;
  this.s = s;
  this.l = l;
  this.a = 1f;
 }
 
 public HSLColor(Color c)
 {
  HSLColor temp = FromRGBA(c);
  h = temp.h;
  s = temp.s;
  l = temp.l;
  a = temp.a;
 }
 
 public static HSLColor FromRGBA(Color c) {
  float h, sl, l;
  float a = c.a;
  
  float cmin =  Mathf.Min(Mathf.Min(c.r, c.g),c.b);
  float cmax =  Mathf.Max(Mathf.Max(c.r, c.g),c.b);
  
  l = (cmin + cmax) / 2;
  // Grey input, where all channels are equal, has no hue or saturation, so both are set to 0.
  if (cmin == cmax) {
   sl = 0;
   h = 0;
  }
  else {
   
   float delta = cmax - cmin;
   
   // For r 1, g 0.5, b 0: l is 0.5, delta is 1 and s is 1, and the hue is (0.5 - 0)/1 = 0.5
   // sextant, which becomes 30°.
   sl = (l <= 0.5f) ? delta / (cmax + cmin) : delta / (2 - (cmax + cmin));
   
   h = 0;
   if (c.r == cmax) {
    h = (c.g - c.b) / delta;
   }
   else if (c.g == cmax) {
    h = 2 + (c.b - c.r) / delta;
   }
   else if (c.b == cmax) {
    h = 4 + (c.r - c.g) / delta;
   }
   // Repeat wraps negative hues: red as the maximum with b greater than g gives -0.5, then -30,
   // then 330.
   h = Mathf.Repeat(h * 60, 360);
  }
  return new HSLColor(h,sl,l,a);
 }
 
 public Color ToRGBA() {
  
  float r,g,b;
  
  float lTemp1, lTemp2;
  
  
  float h = this.h;
  
  if (this.l <= 0.5f) {
   lTemp2 = this.l * (1 + s);
  }
  else {
   lTemp2 = (this.l + s) - (this.l * s);
  }
  
  // lTemp2 and lTemp1 are the highest and lowest channel values for this lightness and saturation,
  // and Value blends between them.
  lTemp1 = 2 * this.l - lTemp2;
      
  if (this.s == 0) {
   float t = this.l;
   b = t;
   g = t;
   r = t;
           
  }
  else {
        
   // Red is sampled 120° ahead of the hue and blue 120° behind it; hue 0 with s 1 and l 0.5 gives
   // r 1, g 0, b 0.
   r = Value(lTemp1, lTemp2, h + 120 );
   g = Value(lTemp1, lTemp2, h);
   b = Value(lTemp1, lTemp2, h - 120 );
   
  }
  
  return new Color( r, g, b, this.a );
 }
 
 private static float Value(float n1, float n2, float hue) {
  hue = Mathf.Repeat(hue, 360) ;
  if (hue < 60) {
   return n1 + (n2 - n1) * hue/60;
  }
  else if (hue < 180) {
   return n2;
  }
  else if (hue < 240) {
   return n1 + (n2 - n1) * (240 - hue)/60;
  }
  else {
   return n1;
  }
 }
 public static implicit operator HSLColor (Color src) {
  return   FromRGBA(src);
 }

 public static implicit operator Color (HSLColor src) {
  return  src.ToRGBA();
 }
}
