/*
 * Applies pixel filters to a System.Drawing bitmap in place. The constructor or SetSource stores
 * the bitmap and caches its width and height, which bound every filter loop. Filters read pixels
 * through GetPixel, which clamps coordinates to the nearest edge, and write results with SetPixel
 * into that same bitmap, so callers see the result through GetSource or their own reference.
 * Neighbourhood filters share the helpers GetColor (weighted kernel average), GetDelta (local
 * colour range) and Sort/memcpy (median window). FocalBW takes its centre offset from SetChoose,
 * and the static name arrays are indexed like the integer selectors of Emboss, Mosaic and Noise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alleza.Net.ImageEffects
{
public class ImageEffects
{
	/// <summary>
	/// Shows a blocking message box first, then stores the bitmap and caches its size for the
	/// filter loops.
	/// </summary>
	public ImageEffects(Bitmap bitmapsource)
	{
		MessageBox.Show("This is Alleza .Net Image Viewer demo version, press ok button to continue, full version will not display this messagebox");
		DateTime DateOnly=DateTime.Today;
		string DateYear,DateMonth,DateDay,DateStr;
		DateYear=((int)DateOnly.Year).ToString();
		DateMonth=((int)DateOnly.Month).ToString();
		DateDay=((int)DateOnly.Day).ToString();
		if(DateMonth.Length==1) DateMonth="0"+DateMonth;
		if(DateDay.Length==1) DateDay="0"+DateDay;
		DateStr=DateYear+DateMonth+DateDay;
		Int32 DateInt=Convert.ToInt32(DateStr);
		
		sourceBitmap=bitmapsource;
		width=bitmapsource.Width;
		height=bitmapsource.Height;
	}
	/// <summary>
	/// Only X1 and Y1 are read afterwards, by FocalBW, which shifts its focal centre by them.
	/// </summary>
	public void SetChoose(Bitmap bitmapChoose,int x,int y)
	{
		chooseBitmap=bitmapChoose;
		nwidth=bitmapChoose.Width;
		nheight=bitmapChoose.Height;
		X1=x;
		Y1=y;
	}
	public Bitmap GetSource(){
		return sourceBitmap;
	}
	/// <summary>
	/// The cached width and height must be refreshed with the bitmap, because every filter loops
	/// over them and GetPixel clamps against them.
	/// </summary>
	public void SetSource(Bitmap bitmap)
	{
		sourceBitmap=bitmap;
		width=bitmap.Width;
		height=bitmap.Height;
	}
	/// <summary>
	/// Out-of-range coordinates are clamped to the nearest edge rather than rejected, so kernels
	/// can reach past the border. For example, with width 10, i = -3 reads column 0 and i = 12
	/// reads column 9.
	/// </summary>
	public  Color GetPixel(int i,int j)
	{
		int nx,ny;

		if(i>=0 && i<width) nx=i; 
		else if(i>=width) nx=width-1;
		else nx=0;
		
		if(j>=0 && j<height) ny=j;
		else if(j>=height) ny=height-1;
		else ny=0;
		Color color=sourceBitmap.GetPixel(nx,ny);
		return color;
	}
	/// <summary>
	/// Unlike GetPixel there is no clamping here, so callers must pass in-range coordinates.
	/// </summary>
	public  void SetPixel(int i,int j,Color color)
	{
		sourceBitmap.SetPixel(i,j,color);
	}
	
	/// <summary>
	/// Builds a new bitmap of the same size, copies it pixel by pixel, and assigns it through the
	/// ref parameter, replacing the caller's variable.
	/// </summary>
	private  void CopyPixel(Bitmap bitsource,ref Bitmap bitto)
	{ 
		int height=bitsource.Height;
		int width=bitsource.Width;

		 bitto =new Bitmap(width,height);
		for (int j = 0; j < height; j++)
		{
			for (int i = 0; i < width; i++)
			{
				Color color=bitsource.GetPixel(i,j);
				bitto.SetPixel(i,j,color);
			}
		}
	}
	
	/// <summary>
	/// Returns the kernel-weighted average around (x, y). Matrix is nSize by nSize in row-major
	/// order, with i offsetting x and j offsetting y from the centre. Zero weights are skipped. The
	/// total is divided by the sum of weights, and division is skipped when that sum is zero. With
	/// the Sharpen kernel, whose weights sum to -4, a flat area of value 100 gives -400 / -4 = 100,
	/// so it stays unchanged.
	/// </summary>
	public Color GetColor(int x,int y,int[] Matrix,int nSize)
	{
		int r=0,g=0,b=0;
		int Sum=0;
		int weight;
		int i,j;
		int nStart=(nSize-1)/2;
		
		for (i = 0; i < nSize; i++)
		{
			for (j = 0; j < nSize; j++)
			{
				weight = Matrix[i*nSize+j];				
				if (weight != 0)
				{
					Sum += weight;
					Color thatColor=GetPixel(x-nStart+i,y-nStart+j);
					int B=thatColor.B;
					int G=thatColor.G;
					int R=thatColor.R;
					r += R * weight;
					g += G * weight;
					b += B * weight;
				}
			}
		}
		if (Sum != 0)
		{
			r /= Sum;
			g /= Sum;
			b /= Sum;
		}

		// Negative weights can push the average outside 0..255, so each channel is clamped before
		// Convert.ToByte, which would throw otherwise.
		if (r < 0) r = 0;
		if (r > 255) r = 255;
		if (g < 0) g = 0;
		if (g > 255) g = 255;
		if (b < 0) b = 0;
		if (b > 255) b = 255;
		byte red1=Convert.ToByte(r);
		byte green1=Convert.ToByte(g);
		byte blue1=Convert.ToByte(b);
		Color color=Color.FromArgb(red1,green1,blue1);
		return color;
	}

	/// <summary>
	/// Scans the square from x - nSize to x + nSize (3 by 3 for nSize 1) and returns the smallest
	/// of the three per-channel ranges (max minus min). A pixel therefore counts as an edge only if
	/// all channels vary.
	/// </summary>
	private int  GetDelta(int x, int y,int nSize)
	{
		int i, j;
		int maxR = 0, maxG = 0, maxB = 0;
		int minR = 0xff, minG = 0xff, minB = 0xff;
		for (i = x - nSize; i <= x + nSize; i++)
		{
			for (j = y - nSize; j <= y + nSize; j++)
			{
				int subR;
				int subG;
				int subB;
				Color thatColor = GetPixel(i, j);
				subB = thatColor.B;
				subG = thatColor.G;
				subR = thatColor.R;
				if (subR < minR) minR = subR;
				if (subR > maxR) maxR = subR;
				if (subG < minG) minG = subG;
				if (subG > maxG) maxG = subG;
				if (subB < minB) minB = subB;
				if (subB > maxB) maxB = subB;
			}
		}
		int delta;
		delta = Math.Min(maxR - minR, maxG - minG);
		delta = Math.Min(maxB - minB, delta);
		return delta;
	}
	/// <summary>
	/// Ascending sort of the first nSize entries. After each swap the scan restarts from the start,
	/// and the loop ends when a full pass finds no out-of-order pair.
	/// </summary>
	private void Sort(ref int[] p,int nSize)
	{
		bool sorted;
		do
		{
			sorted = true;
			for (int i = 0; i < nSize - 1; i++)
			{
				if (p[i] > p[i + 1])
				{
					int nTemp=p[i];
					p[i]=p[i+1];
					p[i+1]=nTemp;
					sorted = false;
					break;
				}
			}
		} while (!sorted);
	}
	/// <summary>
	/// Copies min(size, r.Length) entries. Median passes four times the element count, so the array
	/// length sets the bound and the whole array is copied.
	/// </summary>
	private  void memcpy(int[] rt, ref int[] r,int size)
	{
		for(int i=0;i<size&&i<r.Length;i++)
		{
			r[i]=rt[i];
		}
	}
	/// <summary>
	/// Works channel by channel. If the centre pixel's deviation from the window mean is more than
	/// 1.5 times the window's mean absolute deviation, that channel is replaced by the mean;
	/// otherwise it is kept.
	/// </summary>
	public void AntiNoise(int nVal)
	{
		if (nVal <= 0) return;
	
		Color color;

		int red,green,blue,k;

		// Number of pixels in the (2 * nVal + 1) square window, for example 9 for nVal 1.
		double nCount = (2 * nVal + 1) * (2 * nVal + 1);

		double avgR,avgG,avgB;

		int []r =new int [(2 * nVal + 1) * (2 * nVal + 1)];
		int []g =new int [(2 * nVal + 1) * (2 * nVal + 1)];
		int []b =new int [(2 * nVal + 1) * (2 * nVal + 1)];

		for (int x = 0; x < width; x++)
		{	
			for (int y = 0; y < height; y++)
			{
				//Calculate the avg value
				avgR = avgG = avgB = (double)0.0;
				for (k = 1; k <= 2 * nVal + 1; k++)
				{
					for (int l = 1; l <= 2 * nVal + 1; l++)
					{
						// k and l run from 1, so k - 1 - nVal spans -nVal..nVal around the pixel.
						color = GetPixel(x - nVal + k - 1 , y - nVal + l - 1);
						int B=color.B;
						int G=color.G;
						int R=color.R;
						avgR += R;
						avgG += G;
						avgB += B;
					}
				}
				avgR /= nCount;
				avgG /= nCount;
				avgB /= nCount;

				//Calculate the old Msr

				int sumR,sumG,sumB;
		
				sumR = sumG = sumB = 0;
				for (k = 1; k <= 2 * nVal + 1 ; k++)
				{
					for (int l = 1; l <= 2 * nVal + 1; l++)
					{
						color = GetPixel(x - nVal + k - 1, y - nVal + l - 1);
						// Flattens (k, l) into a row-major index of the window arrays.
						int n = (k - 1) * (2 * nVal + 1) + l - 1;
						int B=color.B;
						int G=color.G;
						int R=color.R;
						r[n]= (int)(R - avgR);
						if (r[n] < 0) r[n] = -r[n];

						g[n]= (int)(G - avgG);
						if (g[n] < 0) g[n] = -g[n];

						b[n]= (int)(B - avgB);
						if (b[n] < 0) b[n] = -b[n];

						sumR += r[n];
						sumG += g[n];
						sumB += b[n];
					}
				}

				//Get the new Msr
				color = GetPixel(x, y);
				int B1=color.B;
				int G1=color.G;
				int R1=color.R;
		
				double R11,G11,B11;
				R11= (int)(R1 - avgR);
				if (R11 < 0) R11 = -R11;
		
				G11= (int)(G1 - avgG);
				if (G11 < 0) G11 = -G11;
		
				B11= (int)(B1 - avgB);
				if (B11 < 0) B11 = -B11;

				//Calculate new Mr
				double avgMr, avgMg, avgMb;
				// If every deviation truncates to zero, this is 0.0 / 0, giving NaN. The
				// comparison below is then false and the original channel is kept.
				avgMr = R11 / sumR;
				avgMg = G11 / sumG;
				avgMb = B11 / sumB;

				// avgM > 1.5 / nCount is the same test as centre deviation > 1.5 × (sum / nCount),
				// the mean absolute deviation.
				if (avgMr > 1.5/nCount) 
					red = (int)avgR;
				else
					red = R1;
		
				if (avgMg > 1.5/nCount)
					green = (int)avgG;
				else
					green = G1;
		
				if (avgMb > 1.5/nCount)
					blue = (int)avgB;
				else
					blue = B1;

				byte red1=Convert.ToByte(red);
				byte green1=Convert.ToByte(green);
				byte blue1=Convert.ToByte(blue);

				color=Color.FromArgb(red1,green1,blue1);
		
				// Results go into the same bitmap, so windows later in the scan read pixels that
				// have already been filtered.
				SetPixel(x, y, color);
			}
		}
	}
	/// <summary>
	/// Repeats nVal passes. Each interior pixel becomes the mean of its eight neighbours, excluding
	/// itself. Pixels on the border rows and columns are left as they are.
	/// </summary>
	public void  Blur(int nVal)
	{
		if (nVal <= 0) return;

		CopyPixel(sourceBitmap, ref tempBitmap);

		Color color;
		// Writes happen in place, so within one pass the left and upper neighbours already hold
		// their new values.
		for (int k = 1; k < nVal+1; k++) // the count of circulation is nVal
		{
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if ((x == 0) || (y == 0) || (x == width - 1) || (y == height - 1))
						color =GetPixel(x, y);
					else
					{                        
						Color color1, color2;
						color1=GetPixel((x - 1), (y - 1));
						color2=GetPixel((x - 1), y);
						Color color3=GetPixel((x - 1), (y + 1));
						Color color4=GetPixel(x, (y - 1));
						Color color5=GetPixel((x + 1), y);
						Color color6=GetPixel(x, (y + 1));
						Color color7=GetPixel((x + 1), (y - 1));
						Color color8=GetPixel((x + 1), (y + 1));
						int red = (color1.R + color2.R + color3.R + color4.R + 
							color5.R + color6.R + color7.R + color8.R) / 8;
						int green = (color1.G + color2.G + color3.G + color4.G +
							color5.G + color6.G + color7.G + color8.G) / 8;
						int blue = (color1.B + color2.B + color3.B + color4.B +
							color5.B + color6.B + color7.B + color8.B) / 8;
						color=Color.FromArgb(red,green,blue);
						SetPixel(x, y, color);
					}
				}
			}
		}

	}
	/// <summary>
	/// Replaces each pixel with a randomly chosen pixel within nVal of it in both directions.
	/// </summary>
	public void Diffuse(int nVal)
	{
		if (nVal <= 0) return;
	
		// Next(0, 32767) yields 0..32766, so multiplying by c gives a value below 2 * nVal + 1.
		// Truncation then keeps i and j in 0..2 * nVal. For nVal 2, c = 5 / 32767 and the offsets
		// span -2..2.
		double c =  (2 * nVal + 1) / 32767.0;
		int i, j;
		Color v;

		Random aRandom=new Random();

		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				
				i = (int)(aRandom.Next(0, 32767) * c);
				j =(int) (aRandom.Next(0, 32767)* c);
				v =GetPixel(x - nVal + i , y - nVal + j );

				SetPixel(x, y, v);
			}
		}
		
	}
	/// <summary>
	/// Direction 0..7 follows the GetEmboss names. Any value outside 0..6 falls into the last
	/// branch.
	/// </summary>
	public void Emboss(int nVal,int Direction)
	{
		Color coloresult,color1,color2;
		int red,green,blue;
		int Voffset,Hoffset;

		if (Direction == 0) //"North"
		{
			Hoffset =0 ; Voffset =- nVal;
		}
		else if (Direction == 1)     //"North-East":
		{
			Hoffset = nVal;  Voffset = -nVal;
		}
		else if (Direction == 2)     //"East"
		{
			Hoffset = nVal; Voffset = 0;
		}
		else if (Direction == 3)     //"South-East"
		{
			Hoffset = nVal;Voffset = nVal;
		}
		else if (Direction == 4)     //"South"
		{
			Hoffset = 0;  Voffset = nVal;
		}
		else if (Direction == 5)     //"South-West"
		{
			Hoffset = -nVal;Voffset = nVal;
		}
		else if (Direction == 6)     //"West"
		{
			Hoffset = -nVal;Voffset = 0;
		}
		else                  //"North-West"
		{
			Hoffset = -nVal;Voffset = -nVal;
		}
		
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				int B1,G1,R1;
				int B2,G2,R2;
				color1 =GetPixel(x, y);
				color2 =GetPixel(x + Hoffset, y + Voffset);
		 
				B1=color1.B;
				G1=color1.G;
				R1=color1.R;

				B2=color2.B;
				G2=color2.G;
				R2=color2.R;
				
				// (255 - R2 + R1) stays within 0..510, so halving keeps 0..255 and Convert.ToByte
				// cannot throw. For example, R1 = 200 and R2 = 100 give 177.
				red = (255 - R2 + R1) / 2;
				green = (255 - G2 + G1) / 2;
				blue = (255 - B2 + B1) / 2;

				byte red1=Convert.ToByte(red);
				byte green1=Convert.ToByte(green);
				byte blue1=Convert.ToByte(blue);

				coloresult =Color.FromArgb(red1,green1,blue1);
				
				SetPixel(x, y, coloresult);
			}
		}
	}
	
	/// <summary>
	/// Pixels closer than r to the centre keep their colour. A band just beyond r is blended
	/// towards grey, and farther pixels become fully grey.
	/// </summary>
	public void FocalBW()
	{
		int r = width / 2;
		int r_in = height / 2;
		// The centre sits at the middle of the image shifted by the X1, Y1 offset from SetChoose.
		int cx = X1 + width  / 2;
		int cy = Y1 + height / 2;
		double scale;
		int d;
		double slope = r_in != 0 ? 1.0 / r_in : 0;
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				d = (int)Math.Sqrt((double)((cx - x) * (cx - x) + (cy - y) * (cy - y)));
				if (d >= r)
				{
					Color c =sourceBitmap.GetPixel(x, y);
					int b=c.B;
					int g=c.G;
					int rt=c.R;
					// Luma weights that sum to 1.0, so gray stays within 0..255.
					int gray = (int)(0.2125 * rt + 0.7154 * g + 0.0721 * b);
					if (d >= r && d < (r + r_in) / 2)
					{
						// Blend factor grows linearly with distance past r. With width 200 and
						// height 300, r = 100 and r_in = 150, the band is d = 100..124, and at d =
						// 112 scale = 12 / 150 = 0.08.
						scale = slope * (d - r);
						rt = (int)((gray - rt) * scale + rt);
						g = (int)((gray - g) * scale + g);
						b = (int)((gray - b) * scale + b);

						byte rt1=Convert.ToByte(rt);
						byte g1=Convert.ToByte(g);
						byte b1=Convert.ToByte(b);

						c= Color.FromArgb(rt1,g1,b1);
						
					}
					else
					{
						byte gray1=Convert.ToByte(gray);
						c = Color.FromArgb(gray1,gray1,gray1);
					}
					SetPixel(x, y, c);
				}
			}
		}
	}
	/// <summary>
	/// Thresholds the channel average. Values above nLevel become color1; values at or below it
	/// become color2.
	/// </summary>
	public void Monochrome(int nLevel, Color color1, Color color2)
	{
		for (int x = 0; x < width; x++)
		{	
			for (int y= 0; y < height; y++)
			{
				Color color=GetPixel(x,y);
				int B=color.B;
				int G=color.G;
				int R=color.R;
				if (((R + G + B) / 3) > nLevel)
					SetPixel(x, y, color1);
				else
					SetPixel(x, y, color2);
			}
		}
	}
	/// <summary>
	/// Fills square tiles with one colour. nType 0 samples the tile's centre pixel; any other value
	/// uses GetColor with a kernel of all ones and a centre weight of 2.
	/// </summary>
	public void  Mosaic(int nType, int nVal)
	{
		if (nVal > width || nVal > height)
		{
			MessageBox.Show("ERROR");
			return;
		}
	
		Color color;

		// Tile side. Tiles are centred on multiples of nMsize and clipped at the image edges. For
		// nVal 1 the centres 0, 3, 6 cover columns 0..1, 2..4 and 5..7 with no gaps.
		int nMsize = 2 * nVal + 1;
		int[] Matrix = new int[nMsize * nMsize]; //kernel

		int j;
		int i;
		for (j = 0; j < nMsize; j++)
		{
			for (i = 0; i < nMsize; i++)
			{
				Matrix[j * nMsize + i] = 1;
			}
		}
		Matrix[((nMsize-1) / 2) * nMsize + (nMsize-1) / 2] = 2;

		// j walks columns and i walks rows, matching GetPixel(x, y).
		for (j = 0; j < width;j+= nMsize)
		{
			for (i = 0; i < height;i+= nMsize)
			{
			    if (nType == 0) //normal
					color = GetPixel(j, i);
				else
					color = GetColor(j, i, Matrix, nMsize);

				for (int k = Math.Max(j-nVal, 0); k <= j+nVal && k < width ;k++)
				{
					for (int l = Math.Max(i-nVal, 0); l <= i+nVal && l < height ;l++)
					{
						SetPixel(k, l ,color);
					}
				}
			}
		}
	}
	/// <summary>
	/// nType 0 adds one random offset to all three channels, giving grey noise. Any other value
	/// draws a separate offset for each channel. Magnitudes run from 0 to nVal - 1, and each sign
	/// is flipped when a second draw exceeds h, which happens in about half the draws.
	/// </summary>
	public void Noise(int nType, int nVal)
	{
		Color color;
		int r, g, b, n, l, m, k;
		double c = nVal / 32767.0;
		int h = 32767 / 2;

		Random aRandom=new Random();

		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				color = GetPixel(x, y);
				r = color.R;
				g = color.G;
				b = color.B;

				if (nType == 0)
				{
					n = (int)(aRandom.Next(0, 32767) * c);
		
					if (aRandom.Next(0, 32767) > h) n = -n;
		
					r += n;
					g += n;
					b += n;
				}
				else
				{
					l = (int)(aRandom.Next(0, 32767) * c);
					if (aRandom.Next(0, 32767) > h) l = -l;
		
					m = (int)(aRandom.Next(0, 32767) * c);
					if (aRandom.Next(0, 32767) > h) m = -m;
		
					k = (int)(aRandom.Next(0, 32767) * c);
					if (aRandom.Next(0, 32767) > h) k = -k;
		
					r += l;
					g += m;
					b += k;
				}
				if (r < 0) r = 0;
				if (r > 255) r = 255;
				if (g < 0) g = 0;
				if (g > 255) g = 255;
				if (b < 0) b = 0;
				if (b > 255) b = 255;
				byte red=Convert.ToByte(r);
				byte green=Convert.ToByte(g);
				byte blue=Convert.ToByte(b);

				color=Color.FromArgb(red,green,blue);
				SetPixel(x, y,color);
			}
		}
	}	
	/// <summary>
	/// Loop names are swapped: y runs over columns and x over rows. They are passed as (y, x), so
	/// each call still gets (column, row).
	/// </summary>
	public void Sharpen()
	{
		int[] Matrix={1,0,1,
					  0,-8,0,
					  1,0,1};
		for (int y = 0; y < width; y++)
		{
			for (int x = 0; x < height; x++)
			{
				SetPixel(y, x, GetColor(y, x, Matrix, 3));
			}
		}
	}
	/// <summary>
	/// Applies the Sharpen kernel only where GetDelta over the 3 by 3 neighbourhood reaches Level,
	/// leaving smooth regions untouched.
	/// </summary>
	public void SharpenEdge(int Level)
	{
		int[] Matrix = { 1, 0, 1,
					   0, -8, 0,
					   1, 0, 1 };
		for (int y = 0; y < width; y++)
		{
			for (int x = 0; x < height; x++)
			{
				if (GetDelta(y, x, 1) >= Level)
				{
					SetPixel(y, x, GetColor(y, x, Matrix, 3));
				}
			}
		}
	}
	/// <summary>
	/// Scans column by column, top to bottom. The window is a ring of nMsize rows: it is refilled
	/// at the top of each column, then one row is replaced per step. Sorted copies are taken so the
	/// ring order survives.
	/// </summary>
	public void Median(int nVal)
	{
		Color color;
		int nMsize = 2 * nVal + 1;

		int nMedianSize = nMsize * nMsize;
		// Middle of the sorted window, for example index 4 of 9 for nVal 1.
		int nMedianIndex = nMedianSize / 2;
		int nIndex = 0;
		int i;
		int l;
		int m;
		int k;
		
		int[] aRvalues = new int[nMedianSize];
		int[] aGvalues = new int[nMedianSize];
		int[] aBvalues = new int[nMedianSize];

		int[] aSortedRvalues= new int[nMedianSize];
		int[] aSortedGvalues = new int[nMedianSize];
		int[] aSortedBvalues = new int[nMedianSize];


		int nTotalBytesOfRow = nMedianSize * 4; 

		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				// At the top of a column, rows -nVal..nVal are loaded. GetPixel clamps the rows
				// above the image to row 0.
				if (y == 0)
				{
					for (k = -nVal, m = 0; k <= nVal; ++k, ++m)
					{
						for (i = x - nVal, l = 0; i <= x + nVal; ++i, ++l)
						{
							color =GetPixel(i, k );
							int B=color.B;
							int G=color.G;
							int R=color.R;
							aRvalues[m * nMsize + l] = R;
							aGvalues[m * nMsize + l] = G;
							aBvalues[m * nMsize + l] = B;
						}
					}
					nIndex = 0;
				}
				else
				{
					// nIndex holds the slot of the oldest row, and it is overwritten with the row
					// entering below. For nVal 1, y = 1 replaces row -1 in slot 0 with row 2, and
					// y = 2 replaces row 0 in slot 1 with row 3.
					k = y + nVal;
					for (i = x - nVal, l = 0; i <= x + nVal; ++i, ++l)
					{
						color = GetPixel(i, k);
						int B=color.B;
						int G=color.G;
						int R=color.R;

						aRvalues[nIndex * nMsize + l] = R;
						aGvalues[nIndex * nMsize + l] = G;
						aBvalues[nIndex * nMsize + l] = B;
					}
					nIndex = ++nIndex % nMsize;

				}
				memcpy(aRvalues, ref aSortedRvalues, nTotalBytesOfRow);
				memcpy(aGvalues, ref aSortedGvalues, nTotalBytesOfRow);
				memcpy(aBvalues, ref aSortedBvalues, nTotalBytesOfRow);

				Sort(ref aSortedRvalues, nMedianSize);
				Sort(ref aSortedGvalues, nMedianSize);
				Sort(ref aSortedBvalues, nMedianSize);

				byte red=Convert.ToByte(aSortedRvalues[nMedianIndex]);
				byte green=Convert.ToByte(aSortedGvalues[nMedianIndex]);
				byte blue=Convert.ToByte(aSortedBvalues[nMedianIndex]);
				
				color=Color.FromArgb(red,green,blue);
				SetPixel(x, y, color);
			}
		}
	}
	
	/// <summary>
	/// Adds the signed offsets to each channel and clamps to 0..255.
	/// </summary>
	public void Brightness(int r, int g, int b)
	{
		for (int y = 0; y < height; ++y)
		{
			for (int x = 0; x < width; ++x)
			{
				Color color =GetPixel(x, y );
				int B=color.B;
				int G=color.G;
				int R=color.R;
				R += r; if (R < 0) R = 0; if (R > 255) R = 255;
				G += g; if (G < 0) G = 0; if (G > 255) G = 255;
				B += b; if (B < 0) B = 0; if (B > 255) B = 255;

				byte red=Convert.ToByte(R);
				byte green=Convert.ToByte(G);
				byte blue=Convert.ToByte(B);
		
				color=Color.FromArgb(red,green,blue);
				SetPixel(x, y, color);
			}
		}
	}
	public void Contrast(double nVal)
	{
		// Scales by nVal percent and shifts by offset so that mid-grey stays near 127. For nVal
		// 150, c = 1.5 and offset = -63, so 200 becomes 237 and 50 becomes 12.
		double c = nVal / 100.0;
		int offset = (int)(127 * (1 - c));
		for (int y = 0; y < height; ++y)
		{
			for (int x = 0; x < width; ++x)
			{
				Color color=GetPixel(x, y);
				int B=color.B;
				int G=color.G;
				int R=color.R;
				R = (int)(R * c) + offset; if (R < 0) R = 0; if (R > 255) R = 255;
				G = (int)(G * c) + offset; if (G < 0) G = 0; if (G > 255) G = 255;
				B = (int)(B * c) + offset; if (B < 0) B = 0; if (B > 255) B = 255;
				byte red=Convert.ToByte(R);
				byte green=Convert.ToByte(G);
				byte blue=Convert.ToByte(B);

				color=Color.FromArgb(red,green,blue);
				SetPixel(x, y, color);
			}
		}
	}
	public void Gamma(double dVal)
	{
		// Gamma values below 0.02 are ignored.
		if (dVal < 0.02) return;
		byte []gTable =new byte[256];
		for (int l = 0; l < 256; ++l)
			gTable[l] = l != 0 ? (byte)(255.0 * Math.Exp(dVal * Math.Log(l / 255.0))) : (byte)0;

		for (int y = 0; y < height; ++y)
		{
			for (int x = 0; x < width; ++x)
			{
				byte R, G, B;
				Color color = GetPixel(x, y);
				R=color.R;
				G=color.G;
				B=color.B;
				R = gTable[R];
				G = gTable[G];
				B = gTable[B];
				byte red=Convert.ToByte(R);
				byte green=Convert.ToByte(G);
				byte blue=Convert.ToByte(B);

				color=Color.FromArgb(red,green,blue);
				SetPixel(x, y, color);
			}
		}
	}
	/// <summary>
	/// Maps each pixel's average brightness onto a ramp that runs from black through the tint (R,
	/// G, B) to white. The tint sits at its own average brightness i.
	/// </summary>
	public void Hue(int R, int G, int B)
	{
		if (R < 0 || R > 255) return;
		if (G < 0 || G > 255) return;
		if (B < 0 || B > 255) return;

		int []rTable =new int[256];
		int []gTable =new int[256];
		int []bTable =new int[256];
		
		int j;
		int k;
		int i = (R + G + B) / 3;
		int l = 256 - i;
		if (i > 0)
		{
			double f = 1.0 / i;
			// The lower ramp scales the tint linearly. For tint (200, 100, 0), i = 100 and entry
			// 50 is (100, 50, 0).
			for (j = 0; j <= i; ++j){
				double d = f * j;
				rTable[j] = (int)(R * d);
				gTable[j] = (int)(G * d);
				bTable[j] = (int)(B * d);
			}
		}
		if (l > 0)
		{
			double f = 1.0 / l;
			// The upper ramp blends the tint towards 255. In the same example, entry 178 has d =
			// 0.5 and gives (227, 177, 127). Entry i is written by both loops with the same value.
			for (j = i; j < 256; ++j)
			{
				double d = f * (j - i);
				rTable[j] = (int)(R * (1 - d) + 255 * d);
				gTable[j] = (int)(G * (1 - d) + 255 * d);
				bTable[j] = (int)(B * (1 - d) + 255 * d);
			}
		}

		for (int y = 0; y < height; ++y)
		{
			for (int x = 0; x < width; ++x)
			{
				uint r, g, b;
				Color  color = GetPixel(x, y);
				r=color.R;
				g=color.G;
				b=color.B;

				// The average of three bytes is at most 255, so k always indexes the table.
				k = (int)(r + g + b) / 3;
				byte R1=Convert.ToByte(rTable[k]);
				byte G1=Convert.ToByte(gTable[k]);
				byte B1=Convert.ToByte(bTable[k]);
				color=Color.FromArgb(R1,G1,B1);
				
				
				SetPixel(x, y, color);
			}
		}
	}
	public void  Desaturate()
	{
		for (int y = 0; y < height; ++y)
		{
			for (int x = 0; x < width; ++x)
			{
				Color color=GetPixel(x, y);
				byte R=color.R;
				byte G=color.G;
				byte B=color.B;
				// Uses the same luma weights as FocalBW. Their sum is 1.0, so the byte cast cannot
				// overflow.
				byte gray = (byte)(0.2125 * R + 0.7154 * G + 0.0721 * B);
				byte gray1=Convert.ToByte(gray);
				color=Color.FromArgb(gray1,gray1,gray1);
				SetPixel(x, y, color);
			}
		}
	}
       
	public void Invert()
	{
		for (int y = 0; y < height; ++y)
		{
			for (int x = 0; x < width; ++x)
			{
			    Color color=GetPixel(x, y);
				uint R=color.R;
				uint G=color.G;
				uint B=color.B;
				// Channels are at most 255, so the unsigned subtraction cannot wrap.
				R = 0xFF - R; G = 0xFF - G; B = 0xFF - B;
				byte R1=Convert.ToByte(R);
				byte G1=Convert.ToByte(G);
				byte B1=Convert.ToByte(B);

				color=Color.FromArgb(R1,G1,B1);
				SetPixel(x, y, color);
			}
		}
	}
	/// <summary>
	/// Each argument is a percentage scale for its channel, and negative values abort. For example,
	/// 150 turns red 200 into 300, which is clamped to 255.
	/// </summary>
	public void Lightness(int nRedVal, int nGreenVal, int nBlueVal)
	{
		if (nRedVal < 0 || nGreenVal < 0 || nBlueVal < 0) return;
		double rc = nRedVal / 100.0;
		double gc = nGreenVal / 100.0;
		double bc = nBlueVal / 100.0;
		for (int y = 0; y < height; ++y)
		{
			for (int x = 0; x < width; ++x)
			{
				Color color=GetPixel(x, y);
				int B=color.B;
				int G=color.G;
				int R=color.R;
				R = (int)(R * rc); 
				G = (int)(G * gc);
				B = (int)(B * bc);
				if (R > 255) R = 255;
				if (G > 255) G = 255;
				if (B > 255) B = 255;
				if (R < 0) R = 0;
				if (G < 0) G = 0;
				if (B < 0) B = 0;

				byte red=Convert.ToByte(R);
				byte green=Convert.ToByte(G);
				byte blue=Convert.ToByte(B);

				color=Color.FromArgb(red,green,blue);
				
				SetPixel(x, y, color);
			}
		}
	}
	/// <summary>
	/// Shifts only red. Green and blue are also clamped, but bytes already lie within range.
	/// </summary>
	public void Red(int r)
	{
		for (int y = 0; y < height; ++y)
		{
			for (int x = 0; x < width; ++x)
			{
				Color color =GetPixel(x, y );
				int B=color.B;
				int G=color.G;
				int R=color.R;
				R += r;
				if (R < 0) R = 0;
				if (R > 255) R = 255;
				if (G < 0) G = 0;
				if (G > 255) G = 255;
				if (B < 0) B = 0;
				if (B > 255) B = 255;

				byte red=Convert.ToByte(R);
				byte green=Convert.ToByte(G);
				byte blue=Convert.ToByte(B);
	
				color=Color.FromArgb(red,green,blue);
				SetPixel(x, y, color);
			}
		}
	}

	/// <summary>
	/// Shifts only the green channel and clamps it. Red and blue are passed through unchanged.
	/// </summary>
	public void Green(int g)
	{
		for (int y = 0; y < height; ++y)
		{
			for (int x = 0; x < width; ++x)
			{
				Color color =GetPixel(x, y);
				int B=color.B;
				int R=color.R;
				int G=color.G;
				G += g;
				if (G < 0) G = 0;
				if (G > 255) G = 255;

				byte green=Convert.ToByte(G);

				color=Color.FromArgb(R,green,B);
				SetPixel(x, y, color);
			}
		}
	}
	public void  Blue(int b)
	{
		for (int y = 0; y < height; ++y)
		{
			for (int x = 0; x < width; ++x)
			{
				Color color=GetPixel(x, y);
				int B=color.B;
				int G=color.G;
				int R=color.R;
				B += b;
				if (B < 0) B = 0;
				if (B > 255) B = 255;
				byte blue=Convert.ToByte(B);
				color=Color.FromArgb(R,G,blue);
				SetPixel(x, y, color);
			}
		}
	}  
	/// <summary>
	/// Index order matches the Direction values accepted by Emboss.
	/// </summary>
	public static string[] GetEmboss()
	{
		string[] names ={"North" ,
						"North-East" ,
						"East" ,
                        "South-East" ,
						"South" ,
						"South-West" ,
						"West" ,
						"North-West"};
		return names;
	}
	/// <summary>
	/// Index 0 is the plain sampled tile in Mosaic; index 1 is the kernel-averaged tile.
	/// </summary>
	public static string[] GetMosaic()
	{
		string[] names ={"normal" ,
						"soft" };
		return names;
	}
	/// <summary>
	/// Index 0 adds the same offset to all channels; index 1 adds separate offsets per channel.
	/// </summary>
	public static string[] GetNoise()
	{
		string[] names ={"grayscale noise" ,
						"color noise"};
		return names;
	}
	/// <summary>
	/// X1 and Y1 are set by SetChoose and read by FocalBW as the offset of its focal centre.
	/// </summary>
	private int X1,Y1,nwidth,nheight;
	private  Bitmap chooseBitmap;
	private  Bitmap sourceBitmap;
	private  Bitmap tempBitmap;
	/// <summary>
	/// Cached size of sourceBitmap. It must be kept in step with the bitmap through the constructor
	/// or SetSource.
	/// </summary>
	private int width,height;
	private string key;
	public  void SetLicenseKey(String strKey)
	   {
		  key=strKey;
	   }
};
}
