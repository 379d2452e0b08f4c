using System;
using ShadowEngine;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Barra de armadura 3D renderizada via display list OpenGL (cilindro com discos nas pontas).
    ///
    /// - Display list cacheado: desenho em ~1 glCallList por barra
    /// - Normais suaves do cilindro (GLU_SMOOTH) para iluminação
    /// - Cor de base por tipo (longitudinal/estribo) e cor de highlight de seleção
    ///
    /// Passo de desenho: glPushMatrix + glTranslatef(origin) + glRotatef(angle, axis) +
    /// glCallList(displayList) + glPopMatrix.
    /// </summary>
    public class BarGL
    {
        public enum Kind { Longitudinal, Stirrup }

        ShadowEngine.Vector3 _origin;
        float _len;
        float _radius;
        float _ax, _ay, _az;
        float _angleDeg;
        float _x1, _y1, _z1, _x2, _y2, _z2;
        float _cr, _cg, _cb;   // cor atual (muda ao selecionar)
        float _crBase, _cgBase, _cbBase; // cor de base (longitudinal vs estribo)
        float _hr = 1.0f, _hg = 0.18f, _hb = 0.12f; // cor de highlight (vermelho–alaranjado)
        int _lista = 0;
        int _slices;

        /// <summary>
        /// Marcador de identidade pra integração com o sistema de seleção/edição.
        /// </summary>
        public int PickTag { get; set; }
        public int BarDIndex { get; set; } // índice na lista de detalhamento

        BarGL() { }

        /// <summary>
        /// Cria BarGL a partir de 2 endpoints absolutos + diâmetro (em metros) + kind.
        /// A translate move o cilindro pro endpoint A e a rotação alinha o eixo Z local
        /// (0→length) com a direção A→B. O tipo define a cor inicial.
        /// </summary>
        public static BarGL FromEndpoints(float x1, float y1, float z1,
                                          float x2, float y2, float z2,
                                          double diameterM, Kind kind)
        {
            // Private so that instances only come from FromEndpoints.
            float dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            float len = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
            BarGL bar = new BarGL();
            bar._x1 = x1; bar._y1 = y1; bar._z1 = z1;
            bar._x2 = x2; bar._y2 = y2; bar._z2 = z2;
            // Bars shorter than 1e-5 m keep only their endpoints. Length stays 0, so Create, Draw
            // and DrawCenterline all return early. Radius, rotation and colour are left at their
            // defaults.
            if (len < 1e-5f)
            {
                bar._len = 0f;
                return bar;
            }

            // From here (dx, dy, dz) is the unit direction A→B, and dz is its cosine against local
            // Z.
            dx /= len; dy /= len; dz /= len;

            float diam = (float)diameterM;
            // Diameter is floored at 6 mm and the radius drawn 5% larger than half of it, e.g. a
            // 10 mm bar gets radius 0.00525 m.
            if (diam < 0.006f) diam = 0.006f;
            float radius = diam * 0.5f * 1.05f;

            // Eixo de rotação = Z local × direção = (-dy, dx, 0).
            float ax = -dy, ay = dx, az = 0f;
            float axLen = (float)Math.Sqrt(ax * ax + ay * ay);
            float angle;
            // An axis length below 1e-6 means the direction lies along ±Z, where the cross product
            // gives no usable axis. X is used instead, with 0° or 180°.
            if (axLen < 1e-6f)
            {
                // Direção paralela a Z: sem rotação ou meia volta.
                ax = 1f; ay = 0f; az = 0f;
                angle = dz >= 0f ? 0f : 180f;
            }
            else
            {
                ax /= axLen; ay /= axLen;
                float cosA = dz;
                // Float rounding can push the unit component slightly past ±1, where Math.Acos
                // returns NaN.
                if (cosA > 1f) cosA = 1f; else if (cosA < -1f) cosA = -1f;
                angle = (float)(Math.Acos(cosA) * 180.0 / Math.PI);
            }

            bar._origin = new ShadowEngine.Vector3(x1, y1, z1);
            bar._len = len;
            bar._radius = radius;
            bar._ax = ax; bar._ay = ay; bar._az = az;
            bar._angleDeg = angle;
            // SteelColor receives the diameter in millimetres, but the colour depends only on the
            // kind.
            SteelColor(kind, diameterM * 1000.0, out bar._cr, out bar._cg, out bar._cb);
            bar._crBase = bar._cr; bar._cgBase = bar._cg; bar._cbBase = bar._cb;
            // Cylinder slices grow with the clamped diameter: 20 from 20 mm, 16 from 12 mm,
            // otherwise 12.
            bar._slices = diam >= 0.02f ? 20 : (diam >= 0.012f ? 16 : 12);
            return bar;
        }

        /// <summary>Raio da barra em metros (usado no cilindro).</summary>
        public float Radius { get { return _radius; } }

        /// <summary>
        /// Endpoints da barra, guardados na construção (FromEndpoints).
        /// </summary>
        public void GetEndpoints(out float x1, out float y1, out float z1,
                                  out float x2, out float y2, out float z2)
        {
            x1 = _x1; y1 = _y1; z1 = _z1;
            x2 = _x2; y2 = _y2; z2 = _z2;
        }

        /// <summary>Muda a cor de base da barra (preenchimento normal).</summary>
        public void SetBaseColor(float r, float g, float b)
        {
            // Also overwrites the current colour, so a highlighted bar loses its highlight until
            // SetHighlighted(true) is called again.
            _crBase = r; _cgBase = g; _cbBase = b;
            _cr = r; _cg = g; _cb = b;
        }

        /// <summary>Muda a cor de highlight que SetHighlighted(true) aplica.</summary>
        public void SetHighlightColor(float r, float g, float b)
        {
            // Only stored here; the current colour changes at the next SetHighlighted(true).
            _hr = r; _hg = g; _hb = b;
        }

        /// <summary>
        /// Ativa/desativa highlight de seleção (cor muda sem recriar display list).
        /// Quando true, barra fica na cor _hr/_hg/_hb (default vermelho–alaranjado).
        /// Quando false, volta à _crBase (longitudinal verde / estribo marrom).
        /// </summary>
        public void SetHighlighted(bool on)
        {
            if (on) { _cr = _hr; _cg = _hg; _cb = _hb; }
            else    { _cr = _crBase; _cg = _cgBase; _cb = _cbBase; }
        }

        static void SteelColor(Kind kind, double diamMm, out float r, out float g, out float b)
        {
            // Padrão desenho: longitudinais VERDE, estribos MARROM.
            if (kind == BarGL.Kind.Stirrup)
            {
                r = 0.52f; g = 0.34f; b = 0.28f;
            }
            else
            {
                r = 0.22f; g = 0.62f; b = 0.28f;
            }
        }

        /// <summary>
        /// Cria o display list (geometria do cilindro+discos). Deve ser chamado dentro
        /// de contexto OpenGL ativo. Idempotente — pode ser chamado múltiplas vezes
        /// (deleta o anterior antes de criar novo, útil se diametro mudar).
        /// </summary>
        public void Create()
        {
            // Degenerate bars get no list, so _lista stays 0 and Draw skips them. The list ID
            // belongs to the context current here, so drawing must use this context or one sharing
            // lists with it.
            if (_len < 1e-5f) return;
            if (_lista != 0) { Gl.glDeleteLists(_lista, 1); _lista = 0; }
            _lista = Gl.glGenLists(1);
            Gl.glNewList(_lista, Gl.GL_COMPILE);

            // Geometria em eixo Z local [0, length], com disco em cada ponta.
            // A cor não entra na list: pode mudar depois sem recriar a geometria.
            Glu.GLUquadric q = Glu.gluNewQuadric();
            Glu.gluQuadricNormals(q, Glu.GLU_SMOOTH);
            Glu.gluQuadricOrientation(q, Glu.GLU_OUTSIDE);
            Glu.gluCylinder(q, _radius, _radius, _len, _slices, 1);

            // GLU_INSIDE flips the disk at z = 0 to face −Z, away from the cylinder. The end disk
            // keeps GLU_OUTSIDE and faces +Z.
            Glu.gluQuadricOrientation(q, Glu.GLU_INSIDE);
            Glu.gluDisk(q, 0, _radius, _slices, 1);

            Gl.glTranslatef(0f, 0f, _len);
            Glu.gluQuadricOrientation(q, Glu.GLU_OUTSIDE);
            Glu.gluDisk(q, 0, _radius, _slices, 1);
            // The translate is recorded in the list, so it is undone here. Otherwise every
            // glCallList would leave the matrix shifted by the bar length.
            Gl.glTranslatef(0f, 0f, -_len);
            Glu.gluDeleteQuadric(q);

            Gl.glEndList();
        }

        /// <summary>
        /// Desenha a barra. Fazer dentro do loop de render, UMA VEZ por barra.
        /// A matriz atual é preservada (PushMatrix/PopMatrix).
        /// </summary>
        public void Draw()
        {
            if (_lista == 0 || _len < 1e-5f) return;
            Gl.glPushMatrix();
            // Origem absoluta = endpoint A. glRotatef alinha Z local com direção A→B.
            Gl.glTranslatef(_origin.X, _origin.Y, _origin.Z);
            // Skips the rotation for bars already along +Z (angle 0).
            if (Math.Abs(_angleDeg) > 0.001f)
                Gl.glRotatef(_angleDeg, _ax, _ay, _az);
            // Colour is set on every call because the list holds none. This is what lets
            // SetHighlighted work without recompiling.
            Gl.glColor3f(_cr, _cg, _cb);
            Gl.glCallList(_lista);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Desenha somente a centerline da barra. Para ser chamado dentro de
        /// um glBegin(GL_LINES) ativo. A largura de linha é controlada pelo caller
        /// através de Gl.glLineWidth() antes do glBegin.
        ///
        /// Usa as coordenadas absolutas armazenadas em FromEndpoints e a cor atual
        /// da barra (base ou highlight).
        /// </summary>
        public void DrawCenterline()
        {
            // Degenerate bars emit no vertex at all, so the caller's GL_LINES pairs stay aligned.
            if (_len < 1e-5f) return;
            Gl.glColor3f(_cr, _cg, _cb);
            Gl.glVertex3f(_x1, _y1, _z1);
            Gl.glVertex3f(_x2, _y2, _z2);
        }

        /// <summary>
        /// Retorna a largura em pixels que a centerline deve ter, baseada no raio da barra.
        /// Barras de maior diâmetro ficam com linha mais grossa, limitada entre 1.2 px
        /// e 4.5 px para evitar poluição visual em vigas com muitas barras.
        /// </summary>
        public float SuggestedCenterlineWidthPx()
        {
            // 400 px per metre of radius: a 10 mm bar (radius 0.00525) gives 2.1 px, and bars from
            // about 21.5 mm hit the 4.5 px cap. The 1.2 px floor only affects degenerate bars,
            // whose radius is 0.
            float px = _radius * 400f;
            if (px < 1.2f) px = 1.2f;
            if (px > 4.5f) px = 4.5f;
            return px;
        }

        /// <summary>Libera display list (útil em limpa scene, mudança de tipo, etc).</summary>
        public void DisposeList()
        {
            // GL errors are swallowed and the handle is cleared regardless, so a later Create
            // starts from a new list.
            if (_lista != 0) { try { Gl.glDeleteLists(_lista, 1); } catch { } _lista = 0; }
        }
    }
}
