// 替身：SM2 加密库 com.sm2.SM2Utils 的替代实现（本机没有该库）。
// 用非压缩公钥（04||X||Y 的十六进制）做 SM2 加密，运算交给 BouncyCastle，返回密文十六进制。
using System.Text;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace com.sm2
{
    public class SM2Utils
    {
        public static string encrypt(string publicKeyHex, string data)
        {
            X9ECParameters x9 = GMNamedCurves.GetByName("sm2p256v1");
            ECDomainParameters domain = new ECDomainParameters(x9.Curve, x9.G, x9.N, x9.H);
            ECPublicKeyParameters key = new ECPublicKeyParameters(x9.Curve.DecodePoint(Hex.Decode(publicKeyHex)), domain);
            SM2Engine engine = new SM2Engine();
            engine.Init(true, new ParametersWithRandom(key, new SecureRandom()));
            byte[] input = Encoding.UTF8.GetBytes(data);
            return Hex.ToHexString(engine.ProcessBlock(input, 0, input.Length)).ToUpper();
        }
    }
}
