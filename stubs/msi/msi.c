/*
 * Stand-in for the Windows Installer (msi.dll), which Linux does not have. Mono loads it as
 * libmsi.so for MMsiUtils' [DllImport("msi.dll")]. It exports the five entry points MMsiUtils
 * calls and answers them from a products file named by the environment variable MSI_PRODUCTS,
 * one product a line, fields separated by tabs:
 *     product code <TAB> name <TAB> version <TAB> install folder <TAB> file;file;...
 * Each file of a product is one of its components, installed at <install folder>/<file>.
 * Build: gcc -shared -fPIC -o libmsi.so msi.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <sys/stat.h>

#define ERROR_SUCCESS 0
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_UNKNOWN_COMPONENT 1607
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define INSTALLSTATE_UNKNOWN -1
#define INSTALLSTATE_ABSENT 2
#define INSTALLSTATE_LOCAL 3
#define GUID_LEN 38
#define MAX_PRODUCTS 64
#define MAX_COMPONENTS 512

typedef struct { char sCode[GUID_LEN + 1]; char sName[256]; char sVersion[64]; char sFolder[1024]; } Product;
typedef struct { char sCode[GUID_LEN + 1]; int nProduct; char sPath[2048]; } Component;

static Product g_aProducts[MAX_PRODUCTS];
static Component g_aComponents[MAX_COMPONENTS];
static int g_nProducts, g_nComponents;

/* Reads the products file anew on each call, so that a change to it is seen at once. */
static void Load(void)
{
    char sLine[8192];
    const char *sFile = getenv("MSI_PRODUCTS");
    FILE *pFile = sFile ? fopen(sFile, "r") : NULL;
    g_nProducts = g_nComponents = 0;
    while (pFile && g_nProducts < MAX_PRODUCTS && fgets(sLine, sizeof(sLine), pFile))
    {
        char *aFields[5] = { 0 }, *pNext = sLine;
        int nField;
        sLine[strcspn(sLine, "\r\n")] = 0;
        for (nField = 0; nField < 5 && pNext; nField++)
        {
            aFields[nField] = pNext;
            pNext = strchr(pNext, '\t');
            if (pNext) *pNext++ = 0;
        }
        if (nField < 4 || strlen(aFields[0]) != GUID_LEN) continue;
        Product *pProduct = &g_aProducts[g_nProducts];
        snprintf(pProduct->sCode, sizeof(pProduct->sCode), "%s", aFields[0]);
        snprintf(pProduct->sName, sizeof(pProduct->sName), "%s", aFields[1]);
        snprintf(pProduct->sVersion, sizeof(pProduct->sVersion), "%s", aFields[2]);
        snprintf(pProduct->sFolder, sizeof(pProduct->sFolder), "%s", aFields[3]);
        for (char *sFileName = aFields[4] ? strtok(aFields[4], ";") : NULL; sFileName && g_nComponents < MAX_COMPONENTS; sFileName = strtok(NULL, ";"))
        {
            /* the component code is the product code with its first group set to a running number */
            Component *pComponent = &g_aComponents[g_nComponents];
            snprintf(pComponent->sCode, sizeof(pComponent->sCode), "{%08X%s", g_nComponents, pProduct->sCode + 9);
            pComponent->nProduct = g_nProducts;
            snprintf(pComponent->sPath, sizeof(pComponent->sPath), "%s/%s", pProduct->sFolder, sFileName);
            g_nComponents++;
        }
        g_nProducts++;
    }
    if (pFile) fclose(pFile);
}

/* UTF-16 (CharSet.Unicode) to UTF-8 and back, for the Basic Multilingual Plane */
static void FromWide(const uint16_t *wsText, char *sOut, size_t nSize)
{
    size_t nLen = 0;
    for (; wsText && *wsText && nLen + 4 < nSize; wsText++)
    {
        uint16_t c = *wsText;
        if (c < 0x80) sOut[nLen++] = (char)c;
        else if (c < 0x800) { sOut[nLen++] = (char)(0xC0 | (c >> 6)); sOut[nLen++] = (char)(0x80 | (c & 0x3F)); }
        else { sOut[nLen++] = (char)(0xE0 | (c >> 12)); sOut[nLen++] = (char)(0x80 | ((c >> 6) & 0x3F)); sOut[nLen++] = (char)(0x80 | (c & 0x3F)); }
    }
    sOut[nLen] = 0;
}

static size_t ToWide(const char *sText, uint16_t *wsOut, size_t nSize)
{
    size_t nLen = 0;
    const unsigned char *p = (const unsigned char *)sText;
    while (*p)
    {
        uint16_t c;
        if (*p < 0x80) c = *p++;
        else if ((*p & 0xE0) == 0xC0 && p[1]) { c = (uint16_t)(((p[0] & 0x1F) << 6) | (p[1] & 0x3F)); p += 2; }
        else if (p[1] && p[2]) { c = (uint16_t)(((p[0] & 0x0F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F)); p += 3; }
        else break;
        if (wsOut && nLen + 1 < nSize) wsOut[nLen] = c;
        nLen++;
    }
    if (wsOut && nSize > 0) wsOut[nLen < nSize ? nLen : nSize - 1] = 0;
    return nLen;
}

/* Copies sValue into a buffer of *pLen characters; *pLen becomes the value's length. */
static int CopyWide(const char *sValue, uint16_t *wsBuffer, uint32_t *pLen)
{
    size_t nLen = ToWide(sValue, NULL, 0);
    uint32_t nSize = *pLen;
    *pLen = (uint32_t)nLen;
    if (!wsBuffer || nSize <= nLen) return ERROR_MORE_DATA;
    ToWide(sValue, wsBuffer, nSize);
    return ERROR_SUCCESS;
}

static int FindProduct(const char *sCode)
{
    for (int n = 0; n < g_nProducts; n++)
        if (strcasecmp(g_aProducts[n].sCode, sCode) == 0) return n;
    return -1;
}

static int FindComponent(const char *sCode)
{
    for (int n = 0; n < g_nComponents; n++)
        if (strcasecmp(g_aComponents[n].sCode, sCode) == 0) return n;
    return -1;
}

int MsiEnumProducts(int nIndex, char *sProductBuf)
{
    Load();
    if (nIndex < 0 || nIndex >= g_nProducts) return ERROR_NO_MORE_ITEMS;
    strcpy(sProductBuf, g_aProducts[nIndex].sCode);
    return ERROR_SUCCESS;
}

int MsiEnumComponents(int nIndex, char *sComponentBuf)
{
    Load();
    if (nIndex < 0 || nIndex >= g_nComponents) return ERROR_NO_MORE_ITEMS;
    strcpy(sComponentBuf, g_aComponents[nIndex].sCode);
    return ERROR_SUCCESS;
}

int MsiGetProductInfo(const uint16_t *wsProduct, const uint16_t *wsProperty, uint16_t *wsValueBuf, uint32_t *pLen)
{
    char sProduct[256], sProperty[256];
    FromWide(wsProduct, sProduct, sizeof(sProduct));
    FromWide(wsProperty, sProperty, sizeof(sProperty));
    Load();
    int nProduct = FindProduct(sProduct);
    if (nProduct < 0) return ERROR_UNKNOWN_PRODUCT;
    if (strcmp(sProperty, "InstalledProductName") == 0) return CopyWide(g_aProducts[nProduct].sName, wsValueBuf, pLen);
    if (strcmp(sProperty, "VersionString") == 0) return CopyWide(g_aProducts[nProduct].sVersion, wsValueBuf, pLen);
    return ERROR_UNKNOWN_PROPERTY;
}

int MsiGetProductCode(const uint16_t *wsComponent, uint16_t *wsProductBuf)
{
    char sComponent[256];
    uint32_t nLen = GUID_LEN + 1;
    FromWide(wsComponent, sComponent, sizeof(sComponent));
    Load();
    int nComponent = FindComponent(sComponent);
    if (nComponent < 0) return ERROR_UNKNOWN_COMPONENT;
    return CopyWide(g_aProducts[g_aComponents[nComponent].nProduct].sCode, wsProductBuf, &nLen);
}

int MsiGetComponentPath(const uint16_t *wsProduct, const uint16_t *wsComponent, uint16_t *wsPathBuf, uint32_t *pLen)
{
    char sProduct[256], sComponent[256];
    struct stat oStat;
    FromWide(wsProduct, sProduct, sizeof(sProduct));
    FromWide(wsComponent, sComponent, sizeof(sComponent));
    Load();
    int nComponent = FindComponent(sComponent);
    if (nComponent < 0 || g_aComponents[nComponent].nProduct != FindProduct(sProduct)) return INSTALLSTATE_UNKNOWN;
    if (wsPathBuf && pLen) CopyWide(g_aComponents[nComponent].sPath, wsPathBuf, pLen);
    return stat(g_aComponents[nComponent].sPath, &oStat) == 0 ? INSTALLSTATE_LOCAL : INSTALLSTATE_ABSENT;
}
