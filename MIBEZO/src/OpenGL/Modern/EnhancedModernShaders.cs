/*
 * GLSL 1.20 sources for three shader programs: lit, unlit flat colour, and lines. Every vertex
 * stage writes gl_ClipVertex in eye space, which user clip planes test against, and gl_Position
 * through uMVP. The unlit and line pairs are the same code and output only uColor.
 */
namespace MIBEZO.OpenGL.Modern
{
    internal static class EnhancedModernShaders
    {
        /// <summary>
        /// The normal is moved into eye space by uNormalMatrix, so the fragment stage lights with
        /// eye-space light directions.
        /// </summary>
        internal const string LitVertex = "\r\n#version 120\r\nattribute vec3 aPosition;\r\nattribute vec3 aNormal;\r\nuniform mat4 uMVP;\r\nuniform mat4 uModelView;\r\nuniform mat3 uNormalMatrix;\r\nvarying vec3 vEyeNormal;\r\nvarying vec3 vEyePos;\r\nvoid main() {\r\n  vec4 eye = uModelView * vec4(aPosition, 1.0);\r\n  vEyePos = eye.xyz;\r\n  vEyeNormal = normalize(uNormalMatrix * aNormal);\r\n  gl_ClipVertex = eye;\r\n  gl_Position = uMVP * vec4(aPosition, 1.0);\r\n}\r\n";

        /// <summary>
        /// Back faces take the flipped normal, so both sides of a face light alike. Wrap keeps a
        /// face turned away from the key light at 0.55 of the key diffuse: ndlK 0 gives 0.55, ndlK
        /// 1 gives 1.0. Ambient blends ground to sky by eye-space N.y: -1 gives ground, 0 half of
        /// each, +1 sky. Specular is multiplied by ndlK, so it is zero on faces turned away from
        /// the key, and the exponent is at least 1.
        /// </summary>
        internal const string LitFragment = "\r\n#version 120\r\nvarying vec3 vEyeNormal;\r\nvarying vec3 vEyePos;\r\nuniform vec4 uColor;\r\nuniform vec3 uKeyDir;\r\nuniform vec3 uFillDir;\r\nuniform vec3 uBounceDir;\r\nuniform vec3 uAmbient;\r\nuniform vec3 uSkyAmbient;\r\nuniform vec3 uGroundAmbient;\r\nuniform vec3 uKeyDiff;\r\nuniform vec3 uFillDiff;\r\nuniform vec3 uBounceDiff;\r\nuniform vec3 uKeySpec;\r\nuniform float uShininess;\r\nvoid main() {\r\n  vec3 N = normalize(vEyeNormal);\r\n  if (!gl_FrontFacing) N = -N;\r\n  vec3 V = normalize(-vEyePos);\r\n  vec3 Kd = normalize(uKeyDir);\r\n  vec3 Fd = normalize(uFillDir);\r\n  vec3 Bd = normalize(uBounceDir);\r\n\r\n  // Strong wrap: shadowed faces stay light gray, not charcoal.\r\n  float ndlK = max(dot(N, Kd), 0.0);\r\n  float ndlF = max(dot(N, Fd), 0.0);\r\n  float ndlB = max(dot(N, Bd), 0.0);\r\n  float wrapK = ndlK * 0.45 + 0.55;\r\n  float wrapF = ndlF * 0.40 + 0.60;\r\n  float wrapB = ndlB * 0.35 + 0.65;\r\n\r\n  float hemi = N.y * 0.5 + 0.5;\r\n  vec3 ambient = uAmbient + mix(uGroundAmbient, uSkyAmbient, hemi);\r\n\r\n  vec3 diffuse = uKeyDiff * wrapK + uFillDiff * wrapF + uBounceDiff * wrapB;\r\n  vec3 H = normalize(Kd + V);\r\n  float spec = pow(max(dot(N, H), 0.0), max(uShininess, 1.0)) * ndlK;\r\n  vec3 lit = uColor.rgb * (ambient + diffuse) + uKeySpec * spec * 0.35;\r\n  // Clamp softly so whites stay clean without crushing midtones.\r\n  lit = min(lit, vec3(1.0));\r\n  gl_FragColor = vec4(lit, uColor.a);\r\n}\r\n";

        internal const string UnlitVertex = "\r\n#version 120\r\nattribute vec3 aPosition;\r\nuniform mat4 uMVP;\r\nuniform mat4 uModelView;\r\nvoid main() {\r\n  vec4 eye = uModelView * vec4(aPosition, 1.0);\r\n  gl_ClipVertex = eye;\r\n  gl_Position = uMVP * vec4(aPosition, 1.0);\r\n}\r\n";

        internal const string UnlitFragment = "\r\n#version 120\r\nuniform vec4 uColor;\r\nvoid main() {\r\n  gl_FragColor = uColor;\r\n}\r\n";

        internal const string LineVertex = "\r\n#version 120\r\nattribute vec3 aPosition;\r\nuniform mat4 uMVP;\r\nuniform mat4 uModelView;\r\nvoid main() {\r\n  vec4 eye = uModelView * vec4(aPosition, 1.0);\r\n  gl_ClipVertex = eye;\r\n  gl_Position = uMVP * vec4(aPosition, 1.0);\r\n}\r\n";

        internal const string LineFragment = "\r\n#version 120\r\nuniform vec4 uColor;\r\nvoid main() {\r\n  gl_FragColor = uColor;\r\n}\r\n";
    }
}
