/*
 * Sends a coupon code to a server and checks the signed reply, with Update polled once per frame.
 * ExchangeCoupon starts a WWW request and replaces any pending one; the request URL carries the
 * coupon, device identifier, platform, game name and a SHA-256 key. Update does nothing until that
 * request is done. It then accepts the reply, calls the stored delegate with 0, and clears both
 * the request and the delegate.
 */
using UnityEngine;
using System.Collections.Generic;

public class CouponExchanger
{
	private const string mCouponURL = "http://localhost:8081/usecoupon?c=";
	private const string mOutputPassword = "COUPON_OUTPUT_PASSWORD_PLACEHOLDER";
	private const string mInputPassword = "COUPON_INPUT_PASSWORD_PLACEHOLDER";

	public delegate void OnCouponExchangedDelegate(int _effects);

	private WWW mWWW;
	private OnCouponExchangedDelegate mOnCouponExchanged;

	public CouponExchanger()
	{
	}

	public void ExchangeCoupon(string _couponID, OnCouponExchangedDelegate _delegate = null)
	{
		mWWW = new WWW(ComposeCoupongHeader(_couponID));

		mOnCouponExchanged = _delegate;
	}

	public void Update()
	{
		if (mWWW != null)
		{
			if (mWWW.isDone)
			{
				bool couponValid = false;

				if (mWWW.error == null)
				{
					string word = mWWW.text;

					// A reply is accepted only if it starts with '4' and the text after '#' equals
					// the SHA-256 of the text before it, the game name and the input password.
					if (word[0] == '4')
					{
						int idxSep = word.IndexOf("#");
						string buff = word.Substring(0,idxSep);
						string checkSum = word.Substring(idxSep+1,word.Length-idxSep-1);

						string md5 = Utils.sha256(buff + "Circuits" + mInputPassword);

						// Check the response
						if (checkSum == md5)
						{
							bool __downloadAll = false;
							List<string> __newsToDownload = new List<string>();

							while (true)
							{								
								idxSep = buff.IndexOf('|');
								
								// ASumo que cada pieza de noticia acaba con '|' ; si no no hay mas y salgo
								if (idxSep == -1) break;
								// idxSep now points just past a '|'. For buff "4|1ab>|0", the
								// first pass reads '1' and the id "ab", which runs up to the first
								// '>'. The second pass reads '0' and sets download-all. The rest,
								// "0", has no '|' and ends the loop.
								idxSep++;
								
								if (buff[idxSep] == '0')
								{
									// Descargar todo
									__downloadAll = true;
								}
								else if (buff[idxSep] == '1')
								{
									string __id = buff.Substring(idxSep+1, buff.IndexOf(">")-(idxSep+1));
									__newsToDownload.Add(__id);
								}
								
								buff = buff.Substring(idxSep, buff.Length-idxSep);
							}
							Debug.Log(__downloadAll);
							
							couponValid = true;
						}
					}					
				}
				
				if (couponValid)
				{	
					Debug.Log("cupon valido");
					if (mOnCouponExchanged != null)
						mOnCouponExchanged(0);
				}
				else
				{
					Debug.Log("cupon invalido");
				}
				
				// Cleared on every outcome, so a later Update does nothing until ExchangeCoupon is
				// called again.
				mWWW = null;					
				mOnCouponExchanged = null;			
				
			}		
		
		}
	}

    private string ComposeCoupongHeader(string _couponID)
    {
        string mac = SystemInfo.deviceUniqueIdentifier;
        string game = "Circuits".Replace(" ", "_");
        // The key hashes the game name, the coupon and the output password, in that order.
        string tmp = Utils.sha256("Circuits" + _couponID + mOutputPassword);

        return mCouponURL + _couponID + "&m=" + mac + "&p=" + Utils.GetPlatformID() + "&g=" + game + "&k=" + tmp;
    }
}
