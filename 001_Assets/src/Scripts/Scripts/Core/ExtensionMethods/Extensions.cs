/*
 * Static extension helpers in one stateless class: statistics, resampling and smoothing for
 * arrays, permutations, lossy conversions to int, gzip compression, binary-serialization cloning,
 * reflection-based diffs written to strings, shuffling, and ordinal and lap-time formatting, plus
 * a few GameObject and Canvas helpers. Most methods stand alone. The int and bool Resample
 * overloads convert to floats and reuse the float Resample. Convolve(width) builds a box kernel
 * for Convolve(kernel). CompareObjectFields sends each value through CompareValueFields or
 * CompareReferenceFields, and ComparePropertiesArray calls CompareProperties once per row.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;

using Ionic.Zlib;

namespace ExtensionMethods
{
	public static class Extensions
	{
		// convert a Dictionary (specified TKey and TVal) to a string represenation
		public static string ToStringKeyValue<TKey, TVal>(this Dictionary<TKey, TVal> dict)
			where TKey : System.IComparable 
				where TVal : System.IComparable
		{
			// Output is one "key = value" line per entry, in the dictionary's enumeration order,
			// with no trailing newline; an empty dictionary yields an empty string.
			return BuildDictionaryString<TKey, TVal>(dict);
		}

		//Convert World Position to Canvas Position (works with both UI and legacy)
		public static Vector2 WorldToCanvas(this Canvas canvas, Vector3 worldPos, Camera cam = null)
		{
			// Falls back to the camera tagged MainCamera when none is passed.
			if (cam == null)
			{
				cam = Camera.main;
			}
			
			Vector3 viewportPos = cam.WorldToViewportPoint(worldPos);
			RectTransform canvasScale = canvas.GetComponent<RectTransform>();

			// Viewport coordinates run from 0 to 1 across the view; they are scaled by the canvas
			// RectTransform size and shifted by half of it, so the result is measured from the
			// canvas centre. Example: viewport (0.75, 0.5) on a 1920x1080 canvas gives (480, 0).
			return new Vector2((viewportPos.x * canvasScale.sizeDelta.x) - (canvasScale.sizeDelta.x * 0.5f),
		                   (viewportPos.y * canvasScale.sizeDelta.y) - (canvasScale.sizeDelta.y * 0.5f));
		}

		public static float Sum(this float[] x)
		{
			int n = x.Length;
			float sum = 0;
			
			for (int i = 0; i < n; i++)
			{
				sum += x[i];
			}
			
			return sum;
		}

		public static float Min(this float[] x)
		{
			int n = x.Length;
			// Starting at float.MaxValue means an empty array returns float.MaxValue instead of
			// throwing; Max likewise returns float.MinValue for an empty array.
			float min = float.MaxValue;
			
			for (int i = 0; i < n; i++)
			{
				if (x[i] < min)
				{
					min = x[i];
				}
			}
			
			return min;
		}
		
		public static float Max(this float[] x)
		{
			int n = x.Length;
			float max = float.MinValue;
			
			for (int i = 0; i < n; i++)
			{
				if (x[i] > max)
				{
					max = x[i];
				}
			}
			
			return max;
		}

		//Force given array size by linear interpolation
		public static float[] Resample(this float[] x, int N)
		{
			int n = x.Length;
			
			// A non-positive target length or an empty source returns the same input array
			// instance, not a copy.
			if (N <= 0 || n <= 0)
			{
				return x;
			}
			
			float[] resampledArray = new float[N];
			
			float p = 0.0f;
			float t = 0.0f;
			int k = 0;
			
			for (int i = 0; i < N; ++i)
			{
				// Output index i maps to source position p = i/(N-1)*(n-1), so the first and last
				// outputs land exactly on the first and last inputs. Example: n=3, N=5 gives p =
				// 0, 0.5, 1, 1.5, 2. When N is 1, p is 0 and the single output is x[0].
				p = (N > 1) ? (i * 1.0f/(N - 1)) * (n-1) : 0.0f;
				k = Mathf.FloorToInt(p);
				
				// At the last sample p equals n-1, so k is pulled back to n-2 and t becomes 1,
				// which Lerp turns into x[n-1]. For a one-element source k stays 0 and both Lerp
				// ends are x[0], so every output equals that element.
				if (k > (n-2))
				{
					k = Mathf.Max(n-2, 0);
				}
				
				t = p - k;
				resampledArray[i] = Mathf.Lerp(x[k], x[Mathf.Min(k+1, n-1)], t);
			}
			
			return resampledArray;
		}
		
		public static bool[] Resample(this bool[] x, int N)
		{
			int n = x.Length;
			
			if (N <= 0 || n <= 0)
			{
				return x;
			}
			
			float[] floatArray = new float[n];
			bool[] resampledArray = new bool[N];
			
			for (int i = 0; i < n; ++i)
			{
				floatArray[i] = (!x[i]) ? 0.0f : 1.0f;
			}
			
			floatArray = Resample(floatArray, N);
			
			if (floatArray.Length == N)
			{
				for (int i = 0; i < N; ++i)
				{
					// Booleans become 0 or 1, are interpolated, and a sample is true only above
					// 0.5, so a point exactly halfway between true and false is false. Example:
					// [true, false] resampled to 3 gives values 1, 0.5, 0, so the result is [true,
					// false, false].
					resampledArray[i] = floatArray[i] > 0.5f;
				}
			}
			else
			{
				return x;
			}
			
			return resampledArray;
		}
		
		public static int[] Resample(this int[] x, int N)
		{
			int n = x.Length;
			
			if (N <= 0 || n <= 0)
			{
				return x;
			}
			
			float[] floatArray = new float[n];
			int[] resampledArray = new int[N];
			
			for (int i = 0; i < n; ++i)
			{
				floatArray[i] = (float)x[i];
			}
			
			floatArray = Resample(floatArray, N);
			
			if (floatArray.Length == N)
			{
				for (int i = 0; i < N; ++i)
				{
					// Mathf.RoundToInt rounds halves to the even integer, so [0, 1] resampled to 3
					// gives [0, 0, 1] because the midpoint 0.5 becomes 0.
					resampledArray[i] = Mathf.RoundToInt(floatArray[i]);
				}
			}
			else
			{
				return x;
			}
			
			return resampledArray;
		}
		
		public static float Mean(this float[] x)
		{
			// An empty array returns 0 because the loop never runs.
			int n = x.Length;
			float sum = 0f;

			for (int i = 0; i < n; i++)
			{
				sum += x[i] / n; //prevents overflow
			}
			
			return sum;
		}
		
		//Unbiased estimmator has n-1 divisor
		public static float StandardDeviation(this float[] x)
		{
			int n = x.Length;			
			float mean = Mean(x);	//Recalculates mean
			float variance = 0f;

			for (int i = 0; i < n; i++)
			{
				// Sums the squared deviations from the mean before the n-1 division below.
				// Example: [1, 2, 3] has mean 2, squared deviations summing to 2, variance 2/2 =
				// 1, so the result is 1.
				variance += (x[i] - mean) * (x[i] - mean);
			}
			
			return Mathf.Sqrt(variance / (n-1));
		}

		public static float[] Convolve(this float[] input, int kernelWidth = 5)
		{
			if (kernelWidth <= 0)
			{
				return input;
			}
			
			// A non-positive width returns the input untouched. Otherwise each of the kernelWidth
			// weights is 1/kernelWidth, which turns the result into a trailing moving average.
			float[] kernel = new float[kernelWidth];
			
			for (int i = 0; i < kernelWidth; i++)
			{
				kernel[i] = 1.0f / kernelWidth;
			}
			
			return Convolve(input, kernel);
		}

		public static float[] Convolve(this float[] input, float[] kernel)
		{
			if (kernel == null)
			{
				return input;
			}
			
			// The full convolution has input.Length + kernel.Length - 1 samples, but only the
			// first input.Length are kept below, so result[i] is the sum over j of
			// input[i-j]*kernel[j], with zeros before the start. Example: with a width-5 box
			// kernel, result[0] = 0.2*input[0], and from result[4] onward each value averages five
			// samples.
			float[] output = new float[input.Length + kernel.Length - 1];
			float[] result = new float[input.Length];

			float weightsSum = Sum(kernel);
			
			// The kernel is rescaled in place so its weights sum to one, which modifies the
			// caller's array. Because the test is an exact float comparison, rounding error in the
			// sum also triggers a small rescale.
			if (weightsSum != 1.0f)
			{
				//kernel weights must sum up to one, check
				if (weightsSum <= 0)
				{
					// A zero or negative weight sum returns an all-zero array of the input's
					// length.
					return result;
				}
				else
				{
					for (int i = 0; i < kernel.Length; i+=1)
					{
						kernel[i] = kernel[i] / weightsSum;
					}
				}
			}	
			
			//convolve
			for (int i = 0; i < input.Length; i+=1)
			{
				for (int j = 0; j < kernel.Length; j+=1)
				{
					output[i + j] += input[i] * kernel[j];
				}
			}

			//crop edges
			for (int i = 0; i < input.Length; i+=1)
			{
				result[i] = output[i];
			}
			
			return result;
		}
		
		//returns num!
		public static int Factorial(this int x)
		{
			// Multiplies x by 1 through x-1. Example: 4 gives 4*1*2*3 = 24. For x above 12 the
			// product exceeds the int range and wraps without an error.
			int result = x;
			
			for (int i = 1; i < x; ++i)
			{
				result *= i;
			}
			
			return result;
		}
		
		//returns row of multidimensional array
		public static T[] Row<T>(this T[,] x, int rowNumber)
		{ 
			// The column count comes from dimension 1; a rowNumber outside dimension 0 throws
			// IndexOutOfRangeException.
			T[] result = new T[x.GetLength(1)];
			
			for (int j = 0; j < x.GetLength(1); j++)
			{
				result[j] = x[rowNumber, j];  
			}
			
			return result;
		}
		
		//all permutations of the given array
		public static T[,] GetPermutations<T>(this T[] x)
		{
			int n = x.Length;
			int currentIndex = 0;
			
			// The result has n! rows of n columns, and GetPermutation fills them in order,
			// advancing currentIndex by one row per permutation.
			T[,] result = new T[x.Length.Factorial(), x.Length];
			
			GetPermutation(x, 0, n - 1, ref result, ref currentIndex);
			
			return result;
		}
		
		//fills the array with a recursive function
		static void GetPermutation<T>(T[] x, int k, int m, ref T[,] result, ref int index)
		{
			// When k reaches the last index, the current arrangement of x is a complete
			// permutation and is copied into row index.
			if (k == m)
			{
				for (int i = 0; i < x.Length; ++i)
				{
					result[index, i] = x[i];
				}
				
				++index;
			}
			else
			{
				for (int i = k; i <= m; i++)
				{
					// Each element from k to m is swapped into position k in turn, the rest are
					// permuted recursively, and then the swap is undone, so x is back in its
					// original order when the call returns. Example: [a, b, c] yields the rows
					// abc, acb, bac, bca, cba, cab. Duplicate elements produce duplicate rows.
					Swap(ref x[k], ref x[i]);
					GetPermutation(x, k + 1, m, ref result, ref index);
					Swap(ref x[k], ref x[i]);
				}
			}
		}
		
		//swaps 2 given variables
		static void Swap<T>(ref T a, ref T b)
		{
			T temp = a;
			a = b;
			b = temp;
		}

		//replaces current array with ascending values
		public static int[] ToIndexArray(this int[] x)
		{
			// Overwrites the caller's array in place and returns that same instance; for example,
			// a length-4 array becomes [0, 1, 2, 3].
			for (int i = 0; i < x.Length; ++i)
			{
				x[i] = i;
			}
			
			return x;
		}

		public static int ToInt(this bool a)
		{
			return (a == true ? 1 : 0);
		}

		public static int ToInt(this float a)
		{
			// Reinterprets the 32 IEEE 754 bits of the float as an int instead of converting its
			// value, so 1.0f gives 1065353216, not 1.
			return BitConverter.ToInt32(BitConverter.GetBytes(a), 0);
		}

		public static int ToInt(this string a)
		{
			if (string.IsNullOrEmpty(a))
			{
				return 0;
			}

			// Adds the UTF-16 code units, so character order is ignored: "ab" and "ba" both give
			// 97 + 98 = 195.
			int val = 0;

			for (int i = 0; i < a.Length; ++i)
			{
				val += a[i]; //converted to ascii
			}

			return val;
		}

		public static int ToInt(this Enum a)
		{
			// Uses the text of the enum value, not its underlying number, so the result follows
			// the character sum of the name.
			return ToInt(a.ToString());
		}

		public static int ToInt(this Color a)
		{
			// Converting to Color32 maps each 0–1 channel to 0–255, so the sum ranges from 0 to
			// 1020, and different colours can share a result.
			Color32 col32 = (Color32)(a);
			
			return col32.r + col32.g + col32.b + col32.a;
		}

		public static int ToInt(this Color32 a)
		{
			return a.r + a.g + a.b + a.a;
		}
		public static int ToInt(this int a)
		{
			return a;
		}

		// convert a byte array to a GZip'd byte array
		public static byte[] GZip(this byte[] raw)
		{
			// The GZipStream is opened with leaveOpen set to true and disposed before ms.ToArray,
			// because disposing it writes the final compressed block while the MemoryStream stays
			// usable.
			using (MemoryStream ms = new MemoryStream())
			{
				using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress, true)) 
				{
					gz.Write(raw, 0, raw.Length);
				}
				
				return ms.ToArray();
			}
		}
		
		// un-gzip the data back to bytes, and return in string form
		public static string GunZip(this byte[] data)
		{
			string txt = null;
			
			// StreamReader decodes the decompressed bytes as UTF-8 unless a byte order mark says
			// otherwise, and disposing the reader also closes the GZipStream.
			using (GZipStream gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			{
				using (StreamReader reader = new StreamReader(gz))
				{
					txt = reader.ReadToEnd();
				}
			}
			
			return txt;
		}

		public static void CopyTo(this Stream input, Stream output) 
		{
			// Copies in 81920-byte chunks until Read returns 0 at end of stream, leaving the
			// output's position just after the written data.
			byte[] buffer = new byte[81920];
			int bytesRead;
			
			while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0) 
			{  
				output.Write(buffer, 0, bytesRead);
			}
		}

		// un-gzip the data back to bytes, and return in bytes form
		public static byte[] GunZipBytes(this byte[] data)
		{
			using (MemoryStream ms = new MemoryStream(data))
			{
				using (GZipStream gz = new GZipStream(ms, CompressionMode.Decompress))
				{
					using (MemoryStream outBuffer = new MemoryStream()) 
					{  
						// The whole decompressed stream is drained into outBuffer before ToArray
						// takes a copy of it.
						gz.CopyTo(outBuffer);
						return outBuffer.ToArray();
					}
				}
			}
		}
	
		// Prepare a struct object for fast cloning with it's own copy of mutable members.
		// Serialize to a byte array, then deserialize that byte array.
		// + Hand cloning requires excessive coding to ensure some members were not accidentally copied by reference
		// + By Reflection (MemberwiseCopy, MemberwiseClone) Copies object by reference, meaning Primitive copy
		// + It's much easier to clone a mutable expensive object to a complete new one (copied by value)
		// + using byte serialization we won't need to rely on maintain deep object hierarchy, as byte serialization
		//  deep copies the root object.
		public static T CloneByBytes<T>(this T obj)
			where T : class
		{
			// Returns null for a null object and for any T whose declared type lacks
			// [Serializable]; the check is made on T, not on the runtime type of obj.
			if (ReferenceEquals(obj, null))
			{
				return null;
			}
			
			if (!typeof(T).IsSerializable)
			{
				return null;
			}

			BinaryFormatter bf = new BinaryFormatter();
			Stream stream = new MemoryStream();
			
			using (stream) 
			{
				bf.Serialize(stream, obj);
				// Serialize leaves the position at the end of the stream, so it is rewound before
				// deserializing the separate copy.
				stream.Seek(0, SeekOrigin.Begin);
				return (T)bf.Deserialize(stream);
			}
		}

		public static string PropertiesToString<T>(this T data)
		{
			StringBuilder sb = new StringBuilder();

			// Reads the public properties of the compile-time type T, so properties that exist
			// only on a derived runtime type are not listed; each line is "Name = value" followed
			// by a newline.
			PropertyInfo[] properties = typeof (T).GetProperties();

			foreach (PropertyInfo propInfo in properties)
			{
				sb.Append(string.Format("{0} = {1}", propInfo.Name, propInfo.GetValue(data, null)));
				sb.Append("\n");
			}

			return sb.ToString();
		}

		// Compare all fields and its differences (the comparer should be the main or ROOT object)
		// Only the main fields are compared.
		public static string CompareProperties<T>(this T original, T other, string delimiter = "\n")
		{
			StringBuilder sb = new StringBuilder();

			bool hasField = false;

			PropertyInfo[] properties = typeof (T).GetProperties();
			foreach (PropertyInfo propInfo in properties)
			{
				try
				{
					// Values are compared by their ToString text, and a failure while reading or
					// formatting one property is logged as a warning and that property is skipped.
					string strOrg = NullToString(propInfo.GetValue(original, null));
					string strOth = NullToString(propInfo.GetValue(other, null));

					// null equals, EMPTY equals, but NULL vs EMPTY
					// => not equals RESULT, so we need to handle these cases.
					strOrg = string.IsNullOrEmpty(strOrg) ? null : strOrg;
					strOth = string.IsNullOrEmpty(strOth) ? null : strOth;
					
					if (strOrg != strOth)
					{
						// The delimiter goes before every entry except the first, so none trails
						// at the end, e.g. "Speed: 1 => 2, Name: a => b" with ", " as the
						// delimiter.
						if (hasField)
						{
							sb.Append(delimiter);
						}

						sb.Append(string.Format("{0}: {1} => {2}", propInfo.Name, strOrg, strOth));
						hasField = true;
					}
				}
				catch (Exception e)
				{
					Debug.LogWarning("Error when comparing field! " + e.Message);
				}
			}

			return sb.ToString();
		}

		public static string ComparePropertiesArray<T>(this T[] data, T[] other, string rowTitleProperty = null)
		{
			StringBuilder sb = new StringBuilder ();
			
			bool hasField = false;
			
			int nCount = data.Length;
			
			for (int i = 0; i < nCount; ++i)
			{
				// Only indices present in both arrays are compared; extra elements in either array
				// produce no output.
				if (i < other.Length)
				{
					string strComparison = CompareProperties(data[i], other[i], ", ");
					
					if (!string.IsNullOrEmpty(strComparison))
					{
						if (hasField)
						{
							sb.Append("\n");
						}
						
						// Row titles are 1-based, e.g. "ROW 3: Speed: 1 => 2", or they are the
						// value of the named property read from other[i].
						if (string.IsNullOrEmpty(rowTitleProperty))
						{
							sb.Append("ROW ");
							sb.Append((i+1).ToString());
						}
						else
						{
							sb.Append(PropertyToString(other[i], rowTitleProperty));
						}
						
						sb.Append(": ");
						sb.Append(strComparison);
						
						hasField = true;
					}
				}
			}
			
			return sb.ToString();
		}

		// Compare all serializeable fields and its differences (the comparer should be the main or ROOT object)
		// Note: It's different from the CompareProperties one as that one only compares Property Objects and not serialized Public/Private classes
		// 		 This function works essentially for Unity Editor scripting Inspector properties
		public static void CompareObjectFields<T>(this T prevObject, T currObject, string fieldNamePrefix, StringBuilder differencesStringbuilder)
		{
			// The builder is cleared first, so it ends up holding only this call's differences,
			// one line per difference.
			differencesStringbuilder.Length = 0;
			// Get all class fields
			FieldInfo[] fieldInfos = typeof(T).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			for (int fi_i = 0, fi_n = fieldInfos.Length; fi_i < fi_n; fi_i++)
			{
				string fieldName = string.Empty;
				// A field takes part only if it carries the field-name attribute (that name is
				// used, upper-cased) or SerializeField (its own name with "m_" removed,
				// upper-cased). Any other field, including a public one without either attribute,
				// is skipped.
				object[] fieldNameObjs = fieldInfos[fi_i].GetCustomAttributes(typeof(GoogleFieldNameAttribute), true);
				if (fieldNameObjs.Length > 0)
				{
					fieldName = (fieldNameObjs[0] as GoogleFieldNameAttribute).name.ToUpper();
				}
				else
				{
					object[] serializeFieldObjs = fieldInfos[fi_i].GetCustomAttributes(typeof(SerializeField), true);
					if (serializeFieldObjs.Length > 0)
					{
						fieldName = fieldInfos[fi_i].Name.Replace("m_", string.Empty).ToUpper();
					}
				}
				if (!string.IsNullOrEmpty(fieldName))
				{
					// Value-type fields are boxed and compared with Equals, arrays are walked
					// element by element, and strings and other reference types go to the last
					// branch.
					if (fieldInfos[fi_i].FieldType.IsValueType == true)
					{
						object prevValueField = fieldInfos[fi_i].GetValue(prevObject);
						object currValueField = fieldInfos[fi_i].GetValue(currObject);
						CompareValueFields(prevValueField, currValueField, fieldNamePrefix, fieldName, differencesStringbuilder);
					}
					// Array field
					else if (fieldInfos[fi_i].FieldType.IsArray == true)
					{
						var prevArray = fieldInfos[fi_i].GetValue(prevObject) as Array;
						var currArray = fieldInfos[fi_i].GetValue(currObject) as Array;
						if (prevArray != null && currArray != null)
						{
							int prevElementsCount = prevArray.Length;
							int currElementsCount = currArray.Length;
							// A size change is reported once, and then only the first min(prev,
							// curr) elements, which both arrays share, are compared.
							if (prevElementsCount != currElementsCount)
							{
								// Different size
								differencesStringbuilder.AppendFormat ("{0} {1} {2} elements -> {3} elements\n",
								                                      fieldNamePrefix, fieldName, prevElementsCount, currElementsCount);
							}
							for (int fields_n = Mathf.Min(prevElementsCount, currElementsCount), fields_i = 0; fields_i < fields_n; fields_i++)
							{
								var prevElementValue = prevArray.GetValue(fields_i);
								var currentElementValue = currArray.GetValue(fields_i);
								// Null elements are skipped. Every field of an element is compared
								// regardless of attributes, under a label such as
								// "ITEMS[2]+SPEED".
								if (prevElementValue != null && currentElementValue != null)
								{
									var elementFieldInfos = prevElementValue.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
									for (int elemFi_i = 0, elemFi_n = elementFieldInfos.Length; elemFi_i < elemFi_n; elemFi_i++)
									{
										string elemfieldName = (fieldName + "[" + fields_i + "]+" + elementFieldInfos[elemFi_i].Name).Replace("m_", string.Empty).ToUpper();
										if (elementFieldInfos[elemFi_i].FieldType.IsValueType == true)
										{
											object prevValueField = elementFieldInfos[elemFi_i].GetValue(prevElementValue);
											object currValueField = elementFieldInfos[elemFi_i].GetValue(currentElementValue);
											CompareValueFields(prevValueField, currValueField, fieldNamePrefix, elemfieldName, differencesStringbuilder);
										}
										// Array field
										else if (elementFieldInfos[elemFi_i].FieldType.IsArray == true)
										{
											if (prevElementValue != null && currentElementValue != null)
											{
												// One more level of nested arrays is walked the same
												// way, using labels built from the element label
												// plus the inner index, such as
												// "ITEMS[2]+WAYPOINTS[0]".
												var prevElemFieldValue = elementFieldInfos[elemFi_i].GetValue(prevElementValue) as Array;
												var currElemFieldValue = elementFieldInfos[elemFi_i].GetValue(currentElementValue) as Array;
												if (prevElemFieldValue != null && currElemFieldValue != null)
												{
													int prevElemElementsCount = prevElemFieldValue.Length;
													int currElemElementsCount = currElemFieldValue.Length;
													if (prevElemElementsCount != currElemElementsCount)
													{
														// Different size
														differencesStringbuilder.AppendFormat ("{0} {1} {2} elements -> {3} elements\n",
														                                      fieldNamePrefix, elemfieldName, prevElemElementsCount, currElemElementsCount);
													}
													for (int elemElemFields_n = Mathf.Min(prevElemElementsCount, currElemElementsCount), elemElemFields_i = 0; elemElemFields_i < elemElemFields_n; elemElemFields_i++)
													{
														var prevElemElementValue = prevElemFieldValue.GetValue(elemElemFields_i);
														var currElemElementValue = currElemFieldValue.GetValue(elemElemFields_i);
														if (prevElemElementValue != null && currElemElementValue != null)
														{
															var elemElemFieldInfos = prevElemElementValue.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
															for (int elemElemFi_i = 0, elemElemFi_n = elemElemFieldInfos.Length; elemElemFi_i < elemElemFi_n; elemElemFi_i++)
															{
																string elemElemfieldName = (elemfieldName + "[" + elemElemFields_i + "]").Replace("m_", string.Empty).ToUpper();
																if (elemElemFieldInfos[elemElemFi_i].FieldType.IsValueType == true)
																{
																	object prevValueField = elemElemFieldInfos[elemElemFi_i].GetValue(prevElemElementValue);
																	object currValueField = elemElemFieldInfos[elemElemFi_i].GetValue(currElemElementValue);
																	CompareValueFields(prevValueField, currValueField, fieldNamePrefix, elemElemfieldName, differencesStringbuilder);
																}
																// Array field
																else if (elemElemFieldInfos[elemElemFi_i].FieldType.IsArray == true)
																{
																	// Force to NOT Array type just like AI.DebugInfo
																}
																else
																{
																	object prevReferenceField = elemElemFieldInfos[elemElemFi_i].GetValue(prevElemElementValue);
																	object currReferenceField = elemElemFieldInfos[elemElemFi_i].GetValue(currElemElementValue);
																	CompareReferenceFields(prevReferenceField, currReferenceField, fieldNamePrefix, elemElemfieldName, differencesStringbuilder);
																}
															}
														}
													}
												}
											}
										}
										else
										{
											object prevReferenceField = elementFieldInfos[elemFi_i].GetValue(prevElementValue);
											object currReferenceField = elementFieldInfos[elemFi_i].GetValue(currentElementValue);
											CompareReferenceFields(prevReferenceField, currReferenceField, fieldNamePrefix, elemfieldName, differencesStringbuilder);
										}
									}
								}
							}
						}
					}
					else
					{
						object prevReferenceField = fieldInfos[fi_i].GetValue(prevObject);
						object currReferenceField = fieldInfos[fi_i].GetValue(currObject);
						CompareReferenceFields(prevReferenceField, currReferenceField, fieldNamePrefix, fieldName, differencesStringbuilder);
					}
				}
			}
		}
		// Helper function to CompareObjectFields
		private static void CompareValueFields(object prevValueField, object currValueField, string fieldNamePrefix, string fieldName, StringBuilder differencesStringbuilder)
		{
			// The arguments are boxed values, so Equals compares their contents. Each line reads
			// "prefix name old -> new".
			if (prevValueField.Equals(currValueField) == false)
			{
				differencesStringbuilder.AppendFormat ("{0} {1} {2} -> {3}\n",
				                                      fieldNamePrefix, fieldName, prevValueField, currValueField);
			}
		}
		// Helper function to CompareObjectFields
		private static void CompareReferenceFields(	object prevReferenceField, object currReferenceField, string fieldNamePrefix, string fieldName,
		                                           	StringBuilder differencesStringbuilder)
		{
			// When both are non-null, strings are compared by value, enumerable pairs such as
			// lists are not reported, and other references are written with their ToString text.
			if (prevReferenceField != null && currReferenceField != null)
			{
				// Strings
				if (prevReferenceField is string && currReferenceField is string)
				{
					string prevString = prevReferenceField as string;
					string currString = currReferenceField as string;
					if (prevString != currString)
					{
						// Empty strings are shown as the words "Empty string" so that the line has
						// visible text.
						if (string.IsNullOrEmpty(prevString))
						{
							prevString = "Empty string";
						}
						if (string.IsNullOrEmpty(currString))
						{
							currString = "Empty string";
						}
						differencesStringbuilder.AppendFormat ("{0} {1} {2} -> {3}\n", fieldNamePrefix, fieldName, prevString, currString);
					}
				}
				// Other reference type field
				else
				{
					// Forced Cast to NOT IEnumerable Type just like AI.DebugInfo
					if ((prevReferenceField is IEnumerable && currReferenceField is IEnumerable) == false)
					{
						differencesStringbuilder.AppendFormat ("{0} {1} {2} -> {3}\n",
						                                      fieldNamePrefix, fieldName, prevReferenceField, currReferenceField);
					}
				}
			}
			// At least one of them is null
			else
			{
				// Previous still is reference
				if (prevReferenceField != null)
				{
					// Previous is string
					if (prevReferenceField is string)
					{
						string prevString = prevReferenceField as string;
						// Null on one side and an empty string on the other counts as no change;
						// only a non-empty string or a non-string object is reported against null.
						if (string.IsNullOrEmpty(prevString) == false)
						{
							differencesStringbuilder.AppendFormat ("{0} {1} {2} -> Empty string\n", fieldNamePrefix, fieldName, prevString);
						}
					}
					// Previous is reference
					else
					{
						differencesStringbuilder.AppendFormat ("{0} {1} {2} -> null\n", fieldNamePrefix, fieldName, prevReferenceField);
					}
				}
				// Current is still reference
				else if (currReferenceField != null)
				{
					// Current is string
					if (currReferenceField is string)
					{
						string currString = currReferenceField as string;
						if (string.IsNullOrEmpty(currString) == false)
						{
							differencesStringbuilder.AppendFormat ("{0} {1} Empty string -> {2}\n", fieldNamePrefix, fieldName, currString);
						}
					}
					// Current is reference
					else
					{
						differencesStringbuilder.AppendFormat ("{0} {1} null -> {2}\n", fieldNamePrefix, fieldName, currReferenceField);
					}
				}
			}
		}

		public static float[] ToFloatArray(this double[] x)
		{
			int n = x.Length;
			float[] f = new float[n];
			
			for (int i = 0; i < n;  ++i)
			{
				// The cast to float narrows precision, and doubles outside the float range become
				// infinity.
				f[i] = (float)x[i];
			}
			
			return f;
		}

		public static float[] ToFloatArray(this List<double> x)
		{
			int n = x.Count;
			float[] f = new float[n];
			
			for (int i = 0; i < n;  ++i)
			{
				f[i] = (float)x[i];
			}
			
			return f;
		}

		public static double[] ToDoubleArray(this float[] x)
		{
			int n = x.Length;
			double[] d = new double[n];
			
			for (int i = 0; i < n;  ++i)
			{
				d[i] = (double)x[i];
			}
			
			return d;
		}
		
		public static List<T> ToList<T>(this T[] x)
		{
			int n = x.Length;
			List<T> l = new List<T>();
			
			for (int i = 0; i < n;  ++i)
			{
				l.Add(x[i]);
			}
			
			return l;
		}
		
		public static T[] Shuffle<T>(this T[] x)
		{
			// Shuffles a copy, so the caller's array keeps its order and a new shuffled array is
			// returned.
			List<T> l = x.ToList<T>();
			// The IList overload returns the same List it was given, so this cast yields that
			// list.
			l = l.Shuffle() as List<T>;
			x = l.ToArray();
			
			return x;
		}

		public static IList<T> Shuffle<T>(this IList<T> x)
		{
			int n = x.Count;

			System.Random rnd = new System.Random();
			
			// Fisher–Yates shuffle in place: each pass picks k from 0 to n and swaps that element
			// into position n, with n walking down to 1. A new System.Random is created on every
			// call.
			while (n > 1)
			{ 
				n--;
				int k = rnd.Next(n + 1);
				T value = x[k];
				x[k] = x[n];
				x[n] = value;
			}
			
			return x;
		}

		private static string BuildDictionaryString<TKey, TVal>(Dictionary<TKey, TVal> dict)
		{
			// Build a string out of the dictionary
			StringBuilder builder = new StringBuilder();
			// index counts entries so the newline goes between entries but not after the last one.
			int index = 0, count = dict.Keys.Count;

			foreach (TKey key in dict.Keys)
			{
				TVal value = dict[key];				
				builder.Append(key.ToString());
				builder.Append(" = ");
				builder.Append(value.ToString());

				if (index < count - 1)
				{
					builder.Append("\n");
				}

				index++;
			}
			
			return builder.ToString();
		}
		
		private static string NullToString(object a)
		{
			// Keeps null as null instead of producing a string, so CompareProperties can treat
			// null and empty alike.
			return (a == null ? null : a.ToString());
		}


		// deep clones by serializing to byte[] and deserializing from it
		private static byte[] SerializeToByteArray(this object obj)
		{
			// Null in gives null out; otherwise BinaryFormatter writes the whole object graph into
			// a byte array, which Deserialize<T> can rebuild as a separate object.
			if (obj == null)
			{
				return null;
			}
			
			BinaryFormatter bf = new BinaryFormatter();
			
			using (MemoryStream stream = new MemoryStream())
			{
				bf.Serialize(stream, obj);

				return stream.ToArray();
			}
		}
		
		private static T Deserialize<T>(this byte[] byteArray)
			where T : class
		{
			if (byteArray == null)
			{
				return null;
			}
			
			using (var memStream = new MemoryStream())
			{
				var binForm = new BinaryFormatter();
				// The bytes are written and the stream rewound to the start before they are read
				// back.
				memStream.Write(byteArray, 0, byteArray.Length);
				memStream.Seek(0, SeekOrigin.Begin);
				T obj = (T)binForm.Deserialize(memStream);
				
				return obj;
			}
		}

		private static string PropertyToString<T>(this T obj, string fieldName)
		{
			PropertyInfo[] properties = typeof (T).GetProperties();
			
			foreach (PropertyInfo propInfo in properties)
			{
				// The property name must match exactly, with case; if none matches, an error is
				// logged and null is returned.
				if (propInfo.Name == fieldName)
				{
					return propInfo.GetValue(obj, null).ToString();
				}
			}

			Debug.LogError("Parameter name not found! " + fieldName + " in class " + typeof (T));
			return null;
		}

		/// <summary>
		/// Returns an ordinal indicator suffix based on the ordinal number set in &lt;paramref name="rank"/&gt;.
		/// </summary>
		/// <param name="rank">Ordinal number</param>
		/// <returns>One of the "th", "st", "nd" and "rd" strings</returns>
		public static string OrdinalSuffix(this int rank)
		{
			// Examples: 1 gives "st", 22 gives "nd", 13 gives "th", 103 gives "rd" and 0 gives
			// "th".
			string suff = "th";
			
			// Number is between 11th and 19th
			if(rank > 10 && rank < 20)
			{
				return suff;
			}
			
			// Determine suffix according to the ordinal digit
			if(rank % 10 == 1)
			{
				suff = "st";
			}
			else if(rank % 10 == 2)
			{
				suff = "nd";
			}
			else if(rank % 10 == 3)
			{
				suff = "rd";
			}
			
			return suff;
		}

		/// <summary>
		/// Converts the number set in &lt;paramref name="rank"/&gt; to a short string containing an ordinal indicator.
		/// </summary>
		/// <param name="rank">Ordinal number</param>
		/// <returns>String containing representation of number plus its ordinal indicator e.g "1st"</returns>
		public static string ToOrdinal(this int rank)
		{
			// Example: 22 becomes "22nd".
			return (rank + rank.OrdinalSuffix());
		}
		
		// Returns the first component on the object that implements the given interface
		public static T GetInterface<T>(GameObject inObj)
			where T : class
		{
			// Not an extension method. Returns null when T is not an interface type; otherwise it
			// returns the first component, in GetComponents order, whose type implements T, or
			// null if none does.
			if (!typeof(T).IsInterface) 
			{
				return null;
			}
			
			Component[] comps = inObj.GetComponents<Component>();

			foreach (var comp in comps)
			{
				if (!typeof(T).IsAssignableFrom(comp.GetType()))
				{
					continue;
				}
				
				return comp as T;
			}
			
			return null;
		}

		// Returns the full Object hierarchy path
		// Example: /Map3/TrackObject/NorthCurveMesh
		public static string FullPath(this GameObject obj)
		{
			// Walks parent links up to the root, putting each name in front; because the path
			// holds names only, same-named siblings get identical paths.
			string fullPath = "/" + obj.name;
			
			while (obj.transform.parent != null) 
			{
				obj = obj.transform.parent.gameObject;
				fullPath = "/" + obj.name + fullPath;
			}
			
			return fullPath;
		}

		// Returns: LapTime(float) -> String
		//Example: "01.00:000" to represent "1 minute, 0 seconds and 0 milliseconds"
		public static string ToLapTimeString(this float lapTime)
		{
			// Only the minutes component (0–59) of the TimeSpan is shown, so whole hours are not
			// included. Example: 75.5 seconds gives "01.15:500".
			return TimeSpan.FromSeconds(lapTime).ToString("mm'.'ss':'fff");
		}
	}
}
